using UnityEngine;

/// <summary>
/// Every spawn of the game goes through here.
/// </summary>
public static class ObjectInstantiator
{
	public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
	{
		return Object.Instantiate(original, position, rotation);
	}

	public static Object Instantiate(Object original)
	{
		return Object.Instantiate(original);
	}
}
