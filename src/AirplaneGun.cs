using UnityEngine;

/// <summary>
/// A gun that only shows shots (another player's, or the calibration's): bullets fly and mark
/// what they hit; the damage is reported by the shooter's own game.
/// </summary>
public class AirplaneGun : MonoBehaviour
{
	public GameObject bullet;
	public ParticleEmitter[] hitParticles;
	public float speed = 400;
	public int layerMask;

	public string id;
	public string playerName;
	public float power = 1;

	public void Fire(Vector3 pos, Vector3 dir)
	{
		GameObject shot = (GameObject)ObjectInstantiator.Instantiate(bullet, pos, Quaternion.LookRotation(dir));
		GameObject holder = GameObject.Find("cameraHolder");
		SetScreen screen = holder != null ? holder.GetComponent<SetScreen>() : null;
		shot.GetComponent<BulletScript>().SetInformation(true, pos, power, layerMask, screen, hitParticles, dir, speed, gameObject.layer);
	}
}
