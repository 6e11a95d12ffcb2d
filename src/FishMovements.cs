using UnityEngine;

/// <summary>
/// Makes a fish wander on a horizontal plane, within maxDist of where it started.
/// </summary>
public class FishMovements : MonoBehaviour {
	public Vector3 startingPoint;
	public float maxDist;
	public Vector3 rndShift;
	// Use this for initialization
	void Start () {
		startingPoint = transform.position;
		// The target keeps the start height, so fish never change depth.
		rndShift = startingPoint+maxDist*Random.insideUnitSphere;
		rndShift.y = startingPoint.y;
	}
	// Update is called once per frame
	void Update () {
		// Moves one unit per second toward the target; once within 0.1 of it, a new target is
		// chosen.
		if (Vector3.Distance(transform.position,rndShift) > .1f){
			transform.position = Vector3.MoveTowards(transform.position, rndShift, Time.deltaTime);
			Quaternion rotation = Quaternion.LookRotation (rndShift - transform.position);
			transform.rotation = Quaternion.Lerp (transform.rotation, rotation, Time.deltaTime);
		}else{
			rndShift = startingPoint+maxDist*Random.insideUnitSphere;
			rndShift.y = startingPoint.y;
		}
	}
	
	void OnCollisionEnter(Collision collision){
		Debug.Log("Collision");
		foreach (ContactPoint contact in collision.contacts){
			// Sets the target to maxDist along the contact normal from the start point; with
			// several contacts, the last one wins.
			rndShift = startingPoint + maxDist*contact.normal;
			rndShift.y = startingPoint.y;
		}
	}
}
