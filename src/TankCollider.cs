using UnityEngine;

/// <summary>
/// Static tank target. It burns once hit hard enough or bombed, and only bombing removes it, 30
/// seconds later.
/// </summary>
public class TankCollider : MonoBehaviour,Colisionable {

    private MovingAirplane movingAirplane;
    public bool destroyed=false;
    /// <summary>
    /// Hit points. Gunfire subtracts power, and 5 in total sets it burning.
    /// </summary>
    private float count = 5;

    void Start()
    {
        movingAirplane = (MovingAirplane)GameObject.Find("airplane").GetComponent(typeof(MovingAirplane));
        movingAirplane.AddDistanceObject(gameObject);
    }

    public string getName()
    {
        return null;
    }

    public string getId()
    {
        return null;
    }

    public void gotHit(float power)
    {
        count-=power;
        if (count <= 0)
        {
            GetComponent<ParticleEmitter>().emit = true;
            destroyed = true;
        }
    }

    public void gotHit(float power, string where)
    {
        count -= power;
        if (count <= 0)
        {
            GetComponent<ParticleEmitter>().emit = true;
            destroyed = true;
        }
    }

    public void Killed()
    {
        movingAirplane.RemoveDistanceObject(gameObject);
        Destroy(gameObject);
    }

    public void gotBombed(string byWho, float damage)
    {

        // Any bomb destroys it at once, whatever the damage, also when gunfire set it burning.
        // Repeat bombs are ignored so that Killed is scheduled only once.
        if (IsInvoking("Killed")) return;
        GetComponent<ParticleEmitter>().emit = true;
        destroyed = true;
        Invoke("Killed", 30);
    }
}
