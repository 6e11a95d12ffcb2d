using UnityEngine;

/// <summary>
/// The pilot under his parachute: sinks slowly, steers with the stick, and walks on as a soldier
/// once he touches ground.
/// </summary>
public class MovingCharacterParachuter : MovingCharacterOnFoot
{
	public Transform parachute;

	public float descentSpeed = 4;
	public float steerSpeed = 6;

	private bool landed;

	protected override int hits { get { return 1; } }

	void FixedUpdate()
	{
		if (controlReleased || landed || body == null) return;
		Vector3 axis = Stick(leftJoystick);
		bodyTransform.Rotate(0, axis.x * steerSpeed * 10 * Time.deltaTime, 0);
		Vector3 forward = bodyTransform.forward * Mathf.Max(0, axis.y) * steerSpeed;
		body.velocity = new Vector3(forward.x, -descentSpeed, forward.z);
		speed = body.velocity.magnitude;
		height = bodyTransform.position.y;
		if (network != null) network.SendParachuterPosition();
		if (isAirplaneGrounded())
		{
			landed = true;
			body.velocity = Vector3.zero;
			screen.InitFPS();
		}
	}

	public override float getMaxSpeed() { return steerSpeed; }

	public override void gotHit(float power, string id, string playerName, string where)
	{
		Hit(power, id, LanguageScript.Instance.getLanguage("ParachuteShotBy") + playerName);
	}

	// On the ground when something lies less than a metre and a half below.
	public override bool isAirplaneGrounded()
	{
		RaycastHit hit;
		if (!Physics.Raycast(bodyTransform.position, Vector3.down, out hit, 1.5f, ~(1 << LayerMask.NameToLayer("myself")))) return false;
		currentlyObjectHit = hit.collider.gameObject;
		return true;
	}
}
