/*
 * On Awake, assigns a Texture2D to each material slot on this object's renderer that has no main
 * texture. Each texture is loaded by the path prefix plus the material name with instance and
 * clone suffixes removed. It comes from Resources when no BaseGame object exists, otherwise from
 * GameManager's cache.
 */
using UnityEngine;

public class TextureLoader : MonoBehaviour {
	public string path = string.Empty;
	
	private bool speedTesting;
	
	public void Awake()
	{
		// Evaluated once, before loading, so all slots use one source.
		speedTesting = GameObject.Find("BaseGame") == null;
		
		LoadFromCache();
	}
								
	
	Object LoadFromCache(string path, System.Type t)
	{
		return (speedTesting ? Resources.Load(path, t) : GameManager.Instance().LoadFromCache(path, t));
	}
	
	void LoadFromCache()
	{
		// The editor branch edits per-renderer material copies so shared assets are not altered,
		// while builds edit shared materials directly.
		if(Application.isEditor)
		{
			for (int i = 0; i < GetComponent<Renderer>().materials.Length; i++) 
			{
				if (GetComponent<Renderer>().materials[i].mainTexture == null) 
				{  // don't override the textures we've set in the prefab/scene
					GetComponent<Renderer>().materials[i].mainTexture = (Texture2D)LoadFromCache(path+GetComponent<Renderer>().materials[i].name.Replace(" (Instance)", string.Empty).Replace("(Clone)", string.Empty), typeof(Texture2D));
				}
			}
		}
		else
		{
			for (int i = 0; i < GetComponent<Renderer>().sharedMaterials.Length; i++) 
			{
				if (GetComponent<Renderer>().sharedMaterials[i].mainTexture == null) 
				{  // don't override the textures we've set in the prefab/scene
					GetComponent<Renderer>().sharedMaterials[i].mainTexture = (Texture2D)LoadFromCache(path+GetComponent<Renderer>().sharedMaterials[i].name.Replace(" (Instance)", string.Empty).Replace("(Clone)", string.Empty), typeof(Texture2D));
				}
			}
		}
	}
}
