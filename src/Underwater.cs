/*
 * Tracks whether the airplane is in water using trigger enter and exit on colliders in the "Water"
 * layer. It shows a warning on entry and, if the plane stays in, crashes it and requests a retry.
 */
using UnityEngine;

public class Underwater : MonoBehaviour {
	public MovingAirplane movingAirplane;
	public bool underwater=false;
	bool displayingWater;


	#region TriggerEnter

	public void OnTriggerEnter(Collider other) {
		// The underwater flag stops further enters, such as from overlapping water colliders, from
		// restarting the warning or the timer.
		if(!underwater&&other.gameObject.layer==LayerMask.NameToLayer("Water")) {
			Debug.LogError("underwater trigger enter with:"+other.gameObject+name);
			underwater=true;
			displayingWater=true;
			GameManager.Instance().mmanager.warnings.setText(LanguageScript.Instance.getLanguage("OnWater"),Color.red,4);
			// After 7 seconds the plane crashes only if it is still in the water. Leaving earlier
			// cancels the call.
			Invoke("SinkAirplane",7);
		
		}
	}
	#endregion
	

	#region TriggerExit
	
	public void OnTriggerExit(Collider other) {
		// Any exit from a water-layer collider clears the flag, even if another water collider
		// still overlaps the plane.
		if(underwater && other.gameObject.layer==LayerMask.NameToLayer("Water")) {
			Debug.LogError("underwater trigger exit with:"+other.gameObject+name);
			underwater=false;
			CancelInvoke("SinkAirplane");
		}
	}
	#endregion
	


	public void SinkAirplane()
	{
		// A retry is requested only when the crash actually happens.
		if(underwater) {
			movingAirplane.ForceCrash ();
			GameManager.Instance().mmanager.Retry();
		}
		displayingWater=false;
	}
}
