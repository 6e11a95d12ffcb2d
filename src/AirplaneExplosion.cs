/*
 * Plays and stops a plane's smoke and its two explosion effects, and records whether the small or
 * crash explosion was started; StopExplode clears both records and halts both explosions, while
 * the smoke is switched on and off by itself.
 */
using UnityEngine;

/// <summary>
/// The fire and smoke of a hit or crashed plane.
/// </summary>
public class AirplaneExplosion : MonoBehaviour
{
	public ParticleSystem smoke;
	public ParticleSystem smallExplosion;
	public ParticleSystem crashExplosion;

	private bool exploded;
	private bool crashExploded;

	public bool IsExploded() { return exploded; }
	public bool IsCrashExploded() { return crashExploded; }

	public void ExplodeSmall()
	{
		exploded = true;
		smallExplosion.Play();
	}

	public void ExplodeCrash()
	{
		crashExploded = true;
		crashExplosion.Play();
	}

	public void BeginSmoke()
	{
		smoke.Play();
	}

	public void StopSmoke()
	{
		smoke.Stop();
	}

	public void StopExplode()
	{
		exploded = false;
		crashExploded = false;
		smallExplosion.Stop();
		crashExplosion.Stop();
	}
}
