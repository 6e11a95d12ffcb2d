using UnityEngine;

/// <summary>
/// A plane's machine gun: the player's ("gun", also sent to the other players) or an AI plane's
/// ("enemygun"). Each shot is a bullet that damages what it hits.
/// </summary>
public class GunTrajectory : MonoBehaviour, Weapon
{
	public GameObject bullet;
	public ParticleEmitter[] hitParticles;
	public float speed = 400;

	private int mask;
	private NetworkAirplane network;

	public int layermark { set { mask = value; } }

	public void Fire(Vector3 pos, Vector3 dir, int layerMask, float distance, float damage)
	{
		GameObject shot = (GameObject)ObjectInstantiator.Instantiate(bullet, pos, Quaternion.LookRotation(dir));
		GameObject holder = GameObject.Find("cameraHolder");
		SetScreen screen = holder != null ? holder.GetComponent<SetScreen>() : null;
		shot.GetComponent<BulletScript>().SetInformation(true, pos, damage, layerMask, screen, hitParticles, dir, speed * distance, gameObject.layer);
	}

	public void FireWithNetwork(Vector3 pos, Vector3 dir, int layerMask, float distance, float damage)
	{
		Fire(pos, dir, layerMask == 0 ? mask : layerMask, distance, damage);
		if (network == null)
		{
			GameObject airplane = GameObject.Find("airplane");
			if (airplane != null) network = airplane.GetComponent<NetworkAirplane>();
		}
		if (network != null) network.Fire(pos, dir);
	}
}
