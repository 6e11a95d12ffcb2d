using UnityEngine;

/// <summary>
/// What the soldier under his parachute and the soldier on foot share: the body they move, the
/// pistol, and going down when hit too often.
/// </summary>
public abstract class MovingCharacterOnFoot : MovingCharacterBody
{
	public Transform soldier;
	public Transform headTarget;
	public AudioSource gunSound;

	// How many hits bring him down.
	protected abstract int hits { get; }

	public override void InitializeCharacter()
	{
		InitializeBody();
		// He hangs and stands upright, whatever the plane's pitch and roll were.
		bodyTransform.rotation = Quaternion.Euler(0, bodyTransform.eulerAngles.y, 0);
		bullet = (Weapon)GameObject.Find("gun").GetComponent(typeof(Weapon));
		hitNumber = hits;
		numberOfBombs = 0;
		numberOfFires = initNumberOfFires;
		addInternalId();
	}

	// The stick, or the keys and tilt when the stick is untouched.
	protected Vector3 Stick(Joystick stick)
	{
		return stick != null && stick.position != Vector2.zero ? (Vector3)stick.position : InputManager.Instance.getAxis();
	}

	public override int dropBomb() { return numberOfBombs; }

	public override int fireBullet()
	{
		if (numberOfFires <= 0) return 0;
		numberOfFires--;
		// The pistol shoots where he looks, through the scene's gun as the plane's guns do.
		Transform aim = targetToFollow.transform;
		bullet.FireWithNetwork(aim.TransformPoint(0, 0, 0.4f), aim.forward, -1025, 1, 1);
		rotor.FireBullet();
		if (gunSound != null && SmartFoxManager.Instance.listenFX) gunSound.Play();
		return numberOfFires;
	}

	public override void ForceCrash()
	{
		hitNumber = 0;
		if (network != null) network.ParachuteExplode(string.Empty);
	}

	public override void gotBombed(Vector3 pos, string id) { gotHit(hits, id, string.Empty, string.Empty); }

	protected void Hit(float power, string id, string message)
	{
		if (isDead()) return;
		hitNumber -= power;
		if (!isDead()) return;
		if (network != null) network.ParachuteExplode(id);
		screen.GameOver(message);
	}

	public override bool isRealCrash() { return isDead(); }

	public override void RepairAirplane(string message) { hitNumber = hits; Reload(); }

	public override void setReverse(bool reverse) { }

	public override void StartEngine() { }
}
