/*
 * Models a road piece that breaks when bombed and repairs itself after timeOutInSeconds. Setting
 * destroyRoad swaps the road's own collider for the sides and center colliders and gives the
 * center a Rigidbody that FixedUpdate blows away once. When connected, it also sends the new state
 * as an rd extension request carrying getName and the flag. Recalculate and OnEnable instead read
 * the room variable named by getName, so they follow the shared state without sending anything.
 */
using UnityEngine;

using Sfs2X.Entities.Variables;

public class BreakableRoad : MonoBehaviour, Colisionable {

	public float endTime;
	public GameObject sides;
	public GameObject center;
	public bool destroyed;

	public int timeOutInSeconds = 90;

	private bool pushExplosion;

	public bool destroyRoad
	{
	
		
	 get
	 {
	   return destroyed;
	 }
	 
	 set
	 { 
	 	
	 	// Repeated bombs on an already broken road return here, so the repair timer is not
	 	// extended and nothing is resent.
	 	if (destroyed == value) return;

	 	destroyed = value;

	 	Debug.Log ("destroyed:" + destroyed);
	 	if (destroyed)
	 	{
	 		endTime = Time.time + timeOutInSeconds;

			
	 	} else 
		{



			center.transform.localPosition = new Vector3(0f, 0.07f, 0f);

			center.transform.localRotation = Quaternion.identity;
				center.SetActiveRecursively(true);
	 	}
	 	SetColliders(destroyed);


		if (SmartFoxManager.IsConnected()) {
		Sfs2X.Entities.Data.ISFSObject parameters = new Sfs2X.Entities.Data.SFSObject();
		parameters.PutUtfString("n", getName());
		parameters.PutBool("d", value);
		SmartFoxManager.Connection.Send(new Sfs2X.Requests.ExtensionRequest("rd", parameters, SmartFoxManager.room, false));
	 	}
	 }
   
	}

	private void SetColliders(bool destroy) {
		GetComponent<Collider>().enabled = !destroy;
		sides.GetComponent<Collider>().enabled = destroy;
		center.GetComponent<Collider>().enabled = destroy;

		if (destroy)
				{

			if (center.GetComponent<Rigidbody>() == null){
				// Cleared so FixedUpdate pushes the new body exactly once; a body that already
				// exists is left alone.
				pushExplosion = false;

					center.AddComponent<Rigidbody>();
					center.GetComponent<Rigidbody>().mass = 10;
					center.GetComponent<Rigidbody>().angularDrag = 0.01f;
					center.GetComponent<Rigidbody>().drag = 0.01f;

					Invoke ("InactivateCenter", 5f);

			}



		} else 
		{


		if (center.GetComponent<Rigidbody>() != null)
				{

						Destroy (center.GetComponent<Rigidbody>());
				}
		}

	}

	public void InactivateCenter (){

		if (destroyRoad) {
			center.active = false;

		}
	}

	

	public void FixedUpdate() {

		if (!destroyRoad) return;

		if (!pushExplosion) {
			pushExplosion = true;

			if (center.GetComponent<Rigidbody>() != null) {
				print ("bombing");

				

				// The blast origin sits 42 units behind the center along its forward axis, and
				// with radius 0 the full force of 50 applies regardless of distance.
				center.GetComponent<Rigidbody>().AddExplosionForce(50, (center.transform.position + -42f * center.transform.forward), 0, 2, ForceMode.Impulse);
				center.GetComponent<Rigidbody>().AddRelativeTorque(25, 15, 30, ForceMode.Impulse);
			}
		}

		



		// The cast truncates toward zero: bombed at Time.time 10 with timeout 90, endTime is 100,
		// and at 99.5 dist becomes 0, so repair can come up to a second early.
		int dist = (int)(endTime-Time.time);

		

		if (dist <= 0) {

			destroyRoad = false;

			pushExplosion = false;
		}
		
	}

	private bool isBroken(string name) {
	
	if (SmartFoxManager.IsConnected() && SmartFoxManager.room.ContainsVariable(name)) {

	return  SmartFoxManager.room.GetVariable(name).GetBoolValue();
	}
	return false;
	}

	public void Recalculate (){
		Debug.Log ("recalculating road");
		// This local shadows the field, which is written directly below rather than through
		// destroyRoad, so no request is sent.
		bool destroyed = isBroken(getName());

		if (destroyed) {
			endTime = Time.time + timeOutInSeconds;
			Debug.Log ("recalculating broken");
			this.destroyed = true;
			
			
		} else {
		center.transform.localPosition = new Vector3(0f, 0.07f, 0f);

			center.transform.localRotation = Quaternion.identity;
		Debug.Log ("recalculating fixed");
		this.destroyed = false;
		center.SetActiveRecursively (true);
		}

		SetColliders (destroyed);

	}
	public void OnEnable (){

		if ((destroyRoad) || isBroken(getName()))
			center.SetActiveRecursively(false);
	}

	public void gotBombed(string byWho, float damage)
	{	
		Debug.Log ("got bombed by:" + byWho);
		destroyRoad = true;
	}

	//Not used:

	public void gotHit(float power) {}
	public void gotHit (float power, string where){}

	public string getName() {

	return name + transform.parent.gameObject.name;
	}

	public string getId(){ return null;}

}
