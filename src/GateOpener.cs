/*
 * Gate that destroys its own object on any bullet hit, whatever the power, while ignoring bombs
 * and reporting null name and id.
 */
using UnityEngine;

public class GateOpener : MonoBehaviour ,Colisionable{
	
	// Update is called once per frame
	void Update () {
	
	}

    public void gotHit(float power)
    {
        Destroy(gameObject);
    }
    public void gotBombed(string byWho, float damage)
    { }

    public string getName()
    {
        return null;
    }

    public string getId()
    {
        return null;
    }

    public void gotHit(float power, string where)
    {
        Destroy(gameObject);
    }
}
