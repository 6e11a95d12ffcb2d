using UnityEngine;

/// <summary>
/// Loads its heavy content (a prefab from the cache) only when first enabled, or at once when
/// asked.
/// </summary>
public class LoadOnEnable : MonoBehaviour
{
	public string resource;

	private bool loaded;

	void OnEnable()
	{
		LoadImmediately();
	}

	public void LoadImmediately()
	{
		if (loaded) return;
		loaded = true;
		GameObject content = (GameObject)Instantiate(GameManager.Instance().LoadFromCache(resource));
		content.transform.parent = transform;
		content.transform.localPosition = Vector3.zero;
		content.transform.localRotation = Quaternion.identity;
	}
}
