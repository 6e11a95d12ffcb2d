using UnityEngine;

/// <summary>
/// A ring of the ring-chain mission: the player's plane flying through it passes it. Only the
/// current ring is active, so a ring flown out of turn does not count.
/// </summary>
public class M1Ring : MonoBehaviour
{
	public M1Script mission;

	void OnTriggerEnter(Collider other)
	{
		if (other.CompareTag("myself")) mission.NextRing();
	}
}
