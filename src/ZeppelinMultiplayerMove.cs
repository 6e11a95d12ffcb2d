using UnityEngine;

/// <summary>
/// The zeppelin of the zeppelin mode: it follows its path on the match clock; its fans must be
/// shot down before the hull takes damage, and the player who brings it down reports it.
/// </summary>
public class ZeppelinMultiplayerMove : MonoBehaviour, Colisionable, ColisionableZep
{
	public float hitsLeft = 20;
	public Healthbar[] rotorSmokes;
	public string pathName = "zeppelin";
	public float pathSeconds = 600;

	private Vector3[] path;
	private bool down;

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
		SmartFoxManager.Log("zeppelin fan down");
	}

	public void gotHit(float power)
	{
		if (down || IsProtected()) return;
		hitsLeft -= power;
		if (hitsLeft > 0) return;
		down = true;
		NetworkAirplane network = GameObject.Find("airplane").GetComponent<NetworkAirplane>();
		network.ZeppelinDown();
	}

	public void gotHit(float power, string where) { }
	public void gotBombed(string byWho, float damage) { }
	public string getId() { return name; }
	public string getName() { return name; }
}
