using UnityEngine;

/// <summary>
/// A gun whose shots are also sent to the other players.
/// </summary>
public interface Weapon
{
	int layermark { set; }
	void FireWithNetwork(Vector3 pos, Vector3 dir, int layerMask, float distance, float damage);
}
