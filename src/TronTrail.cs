using UnityEngine;

/// <summary>
/// The light trail behind a carried flag: long while it moves fast, short when slow.
/// </summary>
public class TronTrail : MonoBehaviour
{
	public TrailRenderer trail;
	public float fastTime = 3;
	public float slowTime = 0.5f;

	public void FastTrail()
	{
		trail.time = fastTime;
	}

	public void SlowTrail()
	{
		trail.time = slowTime;
	}
}
