/*
 * Shows a bullet line for fireRate (0.02 s) after each DrawBulletLine call, jittering its x by up
 * to 0.02 around the x captured in Awake; Update then hides it.
 */
using UnityEngine;

public class BulletLine : MonoBehaviour {

	public float origX, origXStarts;
	
	private float nextFire;
    private float fireRate = 0.02f;
	
	void Awake (){

		origX = gameObject.transform.localPosition.x;
		origXStarts = origX;


	}
	void Update () {
	
	if (Time.time > nextFire)
	{
	  gameObject.SetActive(false);
	}
	}


	public void DrawBulletLine(){

	Vector3 origPosition = gameObject.transform.localPosition;

	float random = Random.Range(-0.02f, 0.02f);

	gameObject.transform.localPosition = new Vector3(origX + random, origPosition.y, origPosition.z);

	nextFire = Time.time + fireRate;

	gameObject.SetActive(true);
	}
}
