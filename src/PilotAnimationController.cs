/*
 * Spawns a pilot model as a child and holds its jump clip frozen on the first frame until Jump
 * sets it playing; EndJump then removes the model and hands over to the parachuter through
 * SetScreen.
 */
using UnityEngine;

public class PilotAnimationController : MonoBehaviour 
{
	private Animation target;
	public GameObject prePilot;
	private GameObject pilotInstance;
	public string jumpFromAirplane;
	
	public bool autoStart;
	public void OnEnable()
	{
		if (autoStart)
			CreatePilot();
	}
	
	public void CreatePilot()
	{
		// Only one instance exists at a time; repeat calls keep the current model.
		if (pilotInstance == null)
		{
			pilotInstance = (GameObject)Instantiate (prePilot);
			pilotInstance.transform.parent = transform;
			pilotInstance.transform.localPosition = Vector3.zero;
			pilotInstance.transform.localRotation = Quaternion.identity;
			pilotInstance.transform.localScale = new Vector3(0.59f, 0.59f, 0.59f);
			
			target = pilotInstance.GetComponent<Animation>();
			target.wrapMode = WrapMode.Once;
			target[jumpFromAirplane].time = 0;
			target[jumpFromAirplane].speed = 0;
		}
	}
	
	public void Jump()
	{
		if (pilotInstance != null && !IsInvoking("EndJump"))
		{
			// Cleanup runs 1.7 s later regardless of clip length, once a jump.
			Invoke ("EndJump", 1.7f);
			target[jumpFromAirplane].speed = 1;
		}
	}
	
	public void EndJump()
	{
		if (pilotInstance != null)
			DestroyImmediate(pilotInstance);
		// Clearing the reference lets a later CreatePilot spawn a fresh model.
		pilotInstance = null;
		GameManager.Instance().getSetScreen().EndJumpInitParachuter();
	}
}
