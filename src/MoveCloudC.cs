/*
 * Slides a cloud along local z in a loop of length 2 × dist, using the time CloudC pushes. Near
 * either end it shrinks its particles, so the wrap from one end to the other is hidden.
 */
using UnityEngine;

public class MoveCloudC : MonoBehaviour {
	public int dist = 3000;
	public float randomSpeed;
	public double timeInSeconds;

	Vector3 startPos;
	ParticleEmitter pe;
	/// <summary>
	/// Original particle sizes; scaling always multiplies these, so scales never compound.
	/// </summary>
	Particle[] particles;
	bool speedTesting;

	// Use this for initialization
	void Start () {
		startPos = transform.localPosition;
		pe = GetComponent<ParticleEmitter> ();
		particles = pe.particles;
		speedTesting = GameObject.Find ("BaseGame") == null;
		if (!speedTesting && QualityManager.Instance.qualityLevel.terrain == QualityManager.TerrainType.Super) {
			GetComponent<Renderer>().material.renderQueue = 2900;
		}
	}

	private void scaleParticles (float scale){
		// Re-captures sizes when the emitter's particle count changes.
		if (particles.Length != pe.particles.Length)
			particles = pe.particles; // make sure all are scaled
		Particle[] pc = pe.particles;
		for (int i = 0; i < particles.Length; i++)
			pc [i].size = particles [i].size * scale;
		pe.particles = pc;
	}
	// Update is called once per frame
	void Update () {
		if (speedTesting || SmartFoxManager.Instance.gamePaused)
			return;
		Vector3 pos = transform.localPosition;

		// With dist 3000, start z 0, speed 2 and 100 s: (3200 % 6000) − 3000 gives z 200.
		pos.z = (float)((startPos.z + dist + timeInSeconds * randomSpeed) % (dist * 2f)) - dist;

		// Scale goes from 1 to 0 over the last 100 units; at z 2950 it is 0.5.
		if (pos.z > dist - 100)
			scaleParticles ((dist - pos.z) / 100); // transparent to solid
		else if(pos.z < -(dist - 100))
			scaleParticles ((pos.z + dist) / 100);// solid to transparent
		transform.localPosition = pos;
	}
}
