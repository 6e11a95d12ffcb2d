using UnityEngine;

/// <summary>
/// A gun that only shows shots (another player's, or the calibration's): bullets fly and mark
/// what they hit; the damage is reported by the shooter's own game.
/// </summary>
public class AirplaneGun : GunTrajectory
{
	public int layerMask;

	public string id;
	public string playerName;
	public float power = 1;

	public void Fire(Vector3 pos, Vector3 dir)
	{
		Fire(pos, dir, layerMask, 1, power);
	}
}
