// Stand-in for Unity's particle components (UnityEngine): emitted particles are kept in a list; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public struct Particle
	{
		public Vector3 position, velocity;
		public float size, energy, startEnergy, rotation;
		public Color color;
	}

	public class ParticleEmitter : Component
	{
		public bool emit = true, enabled = true;
		public float minEmission, maxEmission, minSize, maxSize, minEnergy, maxEnergy;
		public Particle[] particles = new Particle[0];
		public int particleCount { get { return particles.Length; } }
		public void Emit() { Emit(transform.position, Vector3.zero, (minSize + maxSize) / 2, (minEnergy + maxEnergy) / 2, Color.white); }
		public void Emit(int count) { for (int i = 0; i < count; i++) Emit(); }
		public void Emit(Vector3 pos, Vector3 velocity, float size, float energy, Color color)
		{
			var list = new List<Particle>(particles);
			list.Add(new Particle { position = pos, velocity = velocity, size = size, energy = energy, startEnergy = energy, color = color });
			particles = list.ToArray();
		}
		public void ClearParticles() { particles = new Particle[0]; }
	}

	public class ParticleSystem : Component
	{
		public float startLifetime = 5, startSize = 1;
		public bool enableEmission = true;
		public bool isPlaying { get; private set; }
		public int particleCount { get; private set; }
		/// <summary>
		/// Unity's Play() also plays child systems by default; here only Play(true) reaches them.
		/// </summary>
		public void Play() { isPlaying = true; }
		public void Play(bool withChildren) { isPlaying = true; if (withChildren) foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>()) p.isPlaying = true; }
		public void Stop() { isPlaying = false; }
		public void Clear() { particleCount = 0; }
		/// <summary>
		/// The count never drops with particle lifetime here, unlike Unity.
		/// </summary>
		public void Emit(int count) { particleCount += count; }
	}
}
