using UnityEngine;

/// <summary>
/// The zeppelin of the zeppelin mode: it follows its path on the match clock; its fans must be
/// shot down before the hull takes damage, and the player who brings it down reports it.
/// </summary>
public class ZeppelinMultiplayerMove : MonoBehaviour, Colisionable, ColisionableZep
{
	public float hitsLeft = 20;
	public Healthbar[] rotorSmokes;
	// The hull's life bar, shown once both fans are down.
	public Transform bar;
	public string pathName = "zeppelin";
	public float pathSeconds = 600;

	private Vector3[] path;
	private bool down;
	// The hits the hull started with (the room's zepLife value), taken at the first hit.
	private float full;

	void Start()
	{
		if (bar != null) bar.gameObject.SetActive(!IsProtected());
	}

	void Update()
	{
		if (path == null) path = iTweenPath.GetPath(pathName);
		if (path == null) return;
		// The server's clock of the match (ms since it began) keeps every player's zeppelin in step.
		float seconds = SmartFoxManager.gameBegins / 1000f + Time.timeSinceLevelLoad;
		transform.position = iTween.PointOnPath(path, (seconds / pathSeconds) % 1f);
	}

	public bool IsProtected()
	{
		foreach (Healthbar fan in rotorSmokes)
		{
			if (fan.hitsLeft > 0) return true;
		}
		return false;
	}

	public void OneDown()
	{
		if (bar != null && !IsProtected()) bar.gameObject.SetActive(true);
	}

	public void gotHit(float power)
	{
		if (down || IsProtected()) return;
		if (full <= 0) full = hitsLeft;
		hitsLeft -= power;
		if (bar != null) bar.localScale = new Vector3(Mathf.Max(0, hitsLeft) / full, 1, 1);
		if (hitsLeft > 0) return;
		down = true;
		NetworkAirplane network = GameObject.Find("airplane").GetComponent<NetworkAirplane>();
		network.ZeppelinDown();
	}

	// Named parts (the hull, BulletScript) get both overloads, as ZepellinWay counts them.
	public void gotHit(float power, string where) { gotHit(power); }
	public void gotBombed(string byWho, float damage) { }
	public string getId() { return name; }
	public string getName() { return name; }
}
