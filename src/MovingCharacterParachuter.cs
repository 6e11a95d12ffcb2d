using UnityEngine;

/// <summary>
/// The pilot under his parachute: sinks slowly, steers with the stick, and walks on as a soldier
/// once he touches ground.
/// </summary>
public class MovingCharacterParachuter : MovingCharacter
{
	public Transform soldier;
	public Transform headTarget;
	public Transform parachute;
	public AudioSource gunSound;

	public float descentSpeed = 4;
	public float steerSpeed = 6;

	private Rigidbody body;
	private Transform bodyTransform;
	private bool landed;

	public void SetRigidbody(Rigidbody rigidbody) { body = rigidbody; }
	public void SetTransform(Transform t) { bodyTransform = t; }

	public override void InitializeCharacter()
	{
		screen = GameObject.Find("cameraHolder").GetComponent<SetScreen>();
		warnings = GameObject.Find("MissionManager").GetComponent<MissionManager>().warnings;
		body = GetComponent<Rigidbody>();
		bodyTransform = transform;
		rotor = sc.propeller;
		hitNumber = 1;
		numberOfBombs = 0;
		numberOfFires = initNumberOfFires;
		addInternalId();
	}

	void FixedUpdate()
	{
		if (controlReleased || landed || body == null) return;
		Vector3 axis = leftJoystick != null && leftJoystick.position != Vector2.zero ? (Vector3)leftJoystick.position : InputManager.Instance.getAxis();
		bodyTransform.Rotate(0, axis.x * steerSpeed * 10 * Time.deltaTime, 0);
		Vector3 forward = bodyTransform.forward * Mathf.Max(0, axis.y) * steerSpeed;
		body.velocity = new Vector3(forward.x, -descentSpeed, forward.z);
		pv = body.velocity.magnitude;
		height = bodyTransform.position.y;
		if (network != null) network.SendParachuterPosition();
		if (isAirplaneGrounded())
		{
			landed = true;
			body.velocity = Vector3.zero;
			screen.InitFPS();
		}
	}

	public override int dropBomb() { return numberOfBombs; }

	public override int fireBullet()
	{
		if (numberOfFires <= 0) return 0;
		numberOfFires--;
		rotor.FireBullet();
		if (gunSound != null && SmartFoxManager.Instance.listenFX) gunSound.Play();
		return numberOfFires;
	}

	public override void ForceCrash()
	{
		hitNumber = 0;
		if (network != null) network.ParachuteExplode(string.Empty);
	}

	public override float getMaxSpeed() { return steerSpeed; }

	public override void gotBombed(Vector3 pos, string id) { gotHit(1, id, string.Empty, string.Empty); }

	public override void gotHit(float power, string id, string playerName, string where)
	{
		if (isDead()) return;
		hitNumber -= power;
		if (!isDead()) return;
		if (network != null) network.ParachuteExplode(id);
		screen.GameOver(LanguageScript.Instance.getLanguage("PilotShotParachuteBy") + playerName);
	}

	// On the ground when something lies less than a metre below.
	public override bool isAirplaneGrounded()
	{
		RaycastHit hit;
		if (!Physics.Raycast(bodyTransform.position, Vector3.down, out hit, 1.5f, ~(1 << LayerMask.NameToLayer("myself")))) return false;
		currentlyObjectHit = hit.collider.gameObject;
		return true;
	}

	public override bool isRealCrash() { return isDead(); }

	public override void RepairAirplane(string message) { hitNumber = 1; Reload(); }

	public override void setReverse(bool reverse) { }

	public override void StartEngine() { }
}
