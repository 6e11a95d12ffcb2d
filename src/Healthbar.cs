using UnityEngine;

/// <summary>
/// One of a zeppelin's fans: it smokes when hit hard and, when its hits run out, tells the
/// zeppelin that one fan is down.
/// </summary>
public class Healthbar : MonoBehaviour, Colisionable
{
	public float hitsLeft = 10;
	public ParticleEmitter smoke;
	public Transform bar;

	private bool down;
	// The hits the fan started with (the room's zepFan value), taken at the first hit.
	private float full;

	public void gotHit(float power)
	{
		if (down) return;
		if (full <= 0) full = hitsLeft;
		hitsLeft -= power;
		if (bar != null) bar.localScale = new Vector3(Mathf.Max(0, hitsLeft) / full, 1, 1);
		if (hitsLeft <= 5 && smoke != null) smoke.emit = true;
		if (hitsLeft > 0) return;
		down = true;
		ColisionableZep zeppelin = GetComponentInParent<ColisionableZep>();
		if (zeppelin != null) zeppelin.OneDown();
	}

	// Fans get both overloads from BulletScript, as ZepellinWay counts them.
	public void gotHit(float power, string where) { gotHit(power); }
	public void gotBombed(string byWho, float damage) { }
	public string getId() { return name; }
	public string getName() { return name; }

	public void StopSmoke()
	{
		if (smoke != null) smoke.emit = false;
	}
}
