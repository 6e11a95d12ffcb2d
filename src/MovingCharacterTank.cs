/*
 * Drives a tank from the sticks in each physics step. InitializeCharacter must run first: it
 * fetches the body, screen, warnings and engine, which is the shared rotor cast to
 * TankEngineManager, that driving, firing and damage all use. Each step sends speed and the turret
 * angles over the network when a network is set. Hits lower hitNumber, start smoke once it reaches
 * 10 or less, and at death explode the tank and show the game-over screen.
 */
using UnityEngine;

/// <summary>
/// Driving the tank: the left stick drives and turns, the right one turns the turret and raises
/// the gun; shells go through the tank's gun.
/// </summary>
public class MovingCharacterTank : MovingCharacterBody
{
	public AudioSource engineBeginning;
	public AudioSource engineRunning;

	private TankEngineManager engine;
	private bool reverse;
	private float torretY;
	private float torretX;

	public override void InitializeCharacter()
	{
		InitializeBody();
		// The cast throws unless the plane holder's propeller is a TankEngineManager.
		engine = (TankEngineManager)rotor;
		bullet = (Weapon)engine.gun.GetComponent(typeof(Weapon));
		initNumberOfBombs = 0;
		// The tank's shell count comes from its engine.
		initNumberOfFires = rotor.GunShoot();
		Reload();
		addInternalId();
		StartEngine();
	}

	void FixedUpdate()
	{
		if (controlReleased || body == null || isDead()) return;
		Vector3 drive = leftJoystick != null && leftJoystick.position != Vector2.zero ? (Vector3)leftJoystick.position : InputManager.Instance.getAxis();
		bodyTransform.Rotate(0, drive.x * engine.GetManeuver() * Time.deltaTime, 0);
		// Speed eases toward its target by at most the maximum speed per second. With a maximum of
		// 10 and a deltaTime of 0.02, speed grows 0.2 per step and reaches full speed in one
		// second. Reverse flips the target's sign.
		speed = Mathf.MoveTowards(speed, drive.y * getMaxSpeed() * (reverse ? -1 : 1), getMaxSpeed() * Time.deltaTime);
		Vector3 v = bodyTransform.forward * speed;
		body.velocity = new Vector3(v.x, body.velocity.y, v.z);
		if (rightJoystick != null)
		{
			torretY += rightJoystick.position.x * engine.GetManeuver() * Time.deltaTime;
			// Gun pitch stays between -20 and 5 degrees. A full stick changes it by 20 degrees per
			// second.
			torretX = Mathf.Clamp(torretX - rightJoystick.position.y * 20 * Time.deltaTime, -20, 5);
			engine.torret.localRotation = Quaternion.Euler(0, torretY, 0);
			engine.canon.localRotation = Quaternion.Euler(torretX, 0, 0);
		}
		if (network != null) network.SendTankPosition(torretY, torretX, speed);
	}

	public override int dropBomb() { return numberOfBombs; }

	public override int fireBullet()
	{
		if (numberOfFires <= 0) return 0;
		numberOfFires--;
		// The shell leaves the barrel's mouth with the tank's own reach and damage.
		bullet.FireWithNetwork(engine.canon.TransformPoint(0, 0, 3), engine.canon.forward, engine.gun.layermark, engine.distance, engine.damage);
		rotor.FireBullet();
		return numberOfFires;
	}

	public override void ForceCrash()
	{
		hitNumber = 0;
		rotor.ExplodeCrash();
		if (network != null) network.TankExplode(string.Empty);
	}

	public override float getMaxSpeed() { return engine.GetMaxPower(); }

	/// <summary>
	/// A bomb deals a flat 10.
	/// </summary>
	public override void gotBombed(Vector3 pos, string id) { gotHit(10, id, string.Empty, string.Empty); }

	public override void gotHit(float power, string id, string playerName, string where)
	{
		if (isDead()) return;
		hitNumber -= power;
		// Smoke starts at 10 or less. For example, a repaired tank at 40 smokes after three hits
		// of 10.
		if (hitNumber <= 10) rotor.BeginSmoke();
		if (!isDead()) return;
		rotor.ExplodeCrash();
		if (network != null) network.TankExplode(id);
		screen.GameOver(LanguageScript.Instance.getLanguage("DestroyedBy") + playerName);
	}

	public override bool isAirplaneGrounded() { return true; }

	public override bool isRealCrash() { return isDead(); }

	public override void RepairAirplane(string message)
	{
		// A repair restores 40 hit points and clears the smoke.
		hitNumber = 40;
		rotor.StopSmoke();
		Reload();
	}

	public override void setReverse(bool reverse) { this.reverse = reverse; }

	public override void StartEngine()
	{
		// With engine sound off, the tank still drives, only silently.
		if (!SmartFoxManager.Instance.listenEngine) return;
		engineBeginning.Play();
		engineRunning.loop = true;
		engineRunning.Play();
	}
}
