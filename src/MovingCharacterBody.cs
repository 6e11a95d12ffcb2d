using UnityEngine;

/// <summary>
/// What the tank and the pilot on foot share: the body they move, and taking over the scene's
/// screen, warnings and the engine that the plane holder shows.
/// </summary>
public abstract class MovingCharacterBody : MovingCharacter
{
	protected Rigidbody body;
	protected Transform bodyTransform;

	public void SetRigidbody(Rigidbody rigidbody) { body = rigidbody; }
	public void SetTransform(Transform t) { bodyTransform = t; }

	protected void InitializeBody()
	{
		screen = GameObject.Find("cameraHolder").GetComponent<SetScreen>();
		warnings = GameObject.Find("MissionManager").GetComponent<MissionManager>().warnings;
		sc = (ShowHideAirplane)GameObject.Find("planeHolder").GetComponent(typeof(ShowHideAirplane));
		body = GetComponent<Rigidbody>();
		bodyTransform = transform;
		rotor = sc.propeller;
	}
}
