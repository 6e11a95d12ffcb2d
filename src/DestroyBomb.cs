using UnityEngine;


/// <summary>
/// Removes the bomb after timeout seconds and trims its explosion on lower quality settings.
/// </summary>
public class DestroyBomb : MonoBehaviour
{
    public float timeout = 6f;

    public ParticleSystem explosion;

    void Awake()
    {
        // Without detailed explosions, the explosion lasts only 0.5 seconds
        // and its particles are a fifth of their size.
        if (explosion != null)
        {
            // QualityManager.Instance must already exist when this Awake runs.
            if (!QualityManager.Instance.qualityLevel.detailedExplosions)
            {
                explosion.GetComponent<ParticleSystem>().startLifetime = 0.5f;
                explosion.GetComponent<ParticleSystem>().startSize = explosion.GetComponent<ParticleSystem>().startSize/5;
            }
            // Without high quality particles, both the lifetime and the size
            // of the particles are divided by 5.
            else if (!QualityManager.Instance.qualityLevel.highQualityParticles)
            {
                // E.g. a lifetime of 3 s and size of 10 become 0.6 s and 2.
                explosion.GetComponent<ParticleSystem>().startLifetime = explosion.GetComponent<ParticleSystem>().startLifetime / 5;
                explosion.GetComponent<ParticleSystem>().startSize = explosion.GetComponent<ParticleSystem>().startSize/5;
            }
        }
        // The time set in timeout var is used here. So it will destroy the game object
        // (this case is the bomb) only after some seconds.
        Destroy(gameObject, timeout);
    }
}
