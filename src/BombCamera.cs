using UnityEngine;

/// <summary>
/// Follows a dropped bomb or shell until it explodes, then hands the view back.
/// </summary>
public class BombCamera : MonoBehaviour
{
	public Vector3 offset = new Vector3(0, 3, -8);
	public float afterExplosion = 1.5f;

	private Transform target;
	private Object following;

	public void FollowBomb(BombTrajectory bomb) { Follow(bomb, bomb.transform); }
	public void FollowBomb(TankBombTrajectory bomb) { Follow(bomb, bomb.transform); }

	// Reported once or several times per bomb; only the followed one ends the view.
	public void Exploded(BombTrajectory bomb) { Ended(bomb); }
	public void Exploded(TankBombTrajectory bomb) { Ended(bomb); }

	private void Follow(Object bomb, Transform t)
	{
		CancelInvoke("StopFollowing");
		following = bomb;
		target = t;
		Camera cam = GetComponent<Camera>();
		if (cam != null) cam.enabled = true;
	}

	private void Ended(Object bomb)
	{
		if ((object)following != bomb || IsInvoking("StopFollowing")) return;
		Invoke("StopFollowing", afterExplosion);
	}

	private void StopFollowing()
	{
		following = null;
		target = null;
		Camera cam = GetComponent<Camera>();
		if (cam != null) cam.enabled = false;
	}

	void LateUpdate()
	{
		if (target == null) return;
		transform.position = target.position + offset;
		transform.LookAt(target);
	}
}
