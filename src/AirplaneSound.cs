using UnityEngine;

/// <summary>
/// The plane's sounds: 0 engine start, 1 engine loop, 2 guns, 3 explosion.
/// </summary>
public class AirplaneSound : MonoBehaviour
{
	public AudioSource[] audioSource;
}
