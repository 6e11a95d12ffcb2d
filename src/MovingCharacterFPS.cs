using UnityEngine;

/// <summary>
/// The pilot on foot: walks and turns with the sticks, aims his upper body, shoots, and can take
/// the tank that pops up next to him where tanks are on.
/// </summary>
public class MovingCharacterFPS : MovingCharacterOnFoot
{
	public Transform aiming;
	public Rigidbody target;
	public GameObject toppart;
	public Object tank;

	public float walkSpeed = 3;
	public float turnSpeed = 90;
	public float tankDistance = 4;

	protected override int hits { get { return 2; } }

	/// <summary>
	/// A tank is set down a few metres ahead; walking up to it gets the soldier in.
	/// </summary>
	public void PopUpTank()
	{
		if (SmartFoxManager.IsMultiplayer && !SmartFoxManager.tanksEnabled) return;
		GameObject[] tanks = GameManager.Instance().tanks;
		if (tanks == null || tanks.Length == 0) return;
		int side = SmartFoxManager.allVsAll ? 0 : SmartFoxManager.getAirplaneTeam();
		tank = ObjectInstantiator.Instantiate(tanks[Mathf.Min(side, tanks.Length - 1)], bodyTransform.position + bodyTransform.forward * tankDistance * 2, bodyTransform.rotation);
		warnings.setText(LanguageScript.Instance.getLanguage("BeforeTank"), Color.white, 4);
	}

	void FixedUpdate()
	{
		if (controlReleased || body == null) return;
		Vector3 move = Stick(leftJoystick);
		bodyTransform.Rotate(0, move.x * turnSpeed * Time.deltaTime, 0);
		Vector3 walk = bodyTransform.forward * move.y * walkSpeed;
		body.velocity = new Vector3(walk.x, body.velocity.y, walk.z);
		speed = walk.magnitude;
		if (rightJoystick != null && toppart != null)
		{
			toppart.transform.localRotation = Quaternion.Euler(-rightJoystick.position.y * 45, rightJoystick.position.x * 45, 0);
		}
		if (network != null && toppart != null) network.SendFPSPosition(toppart.transform);
		if (tank != null && Vector3.Distance(((GameObject)tank).transform.position, bodyTransform.position) < tankDistance)
		{
			Destroy(tank);
			tank = null;
			screen.InitTank();
		}
	}

	public override float getMaxSpeed() { return walkSpeed; }

	public override void gotHit(float power, string id, string playerName, string where)
	{
		Hit(power, id, LanguageScript.Instance.getLanguage("ShotBy") + playerName);
	}

	public override bool isAirplaneGrounded() { return true; }
}
