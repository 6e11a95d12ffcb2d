using UnityEngine;

/// <summary>
/// Platform detection and the game's input queries.
/// </summary>
public class InputManager : MonoBehaviour
{
	public static bool isOculus;
}
