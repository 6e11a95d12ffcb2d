/*
 * When this object wakes, fills in the missing main texture on each renderer under it, looking
 * each texture up by its material's name prefixed with path.
 */
using UnityEngine;

public class GroupTextureLoader : MonoBehaviour {
	public string path = string.Empty;
	public void Awake()
	{
		Renderer[] renderers = GetComponentsInChildren<Renderer>();

		foreach(Renderer r in renderers)
		{
			LoadFromCache(r);
		}
	}
	
	string LastWord(string path)
	{
		string[] words = path.Split(new char[]{'/'});
		return words[words.Length - 1];
	}
	
	/// <summary>
	/// Tries Resources.Load on resource, then the main asset bundle by the last path segment, then
	/// the same path under assetBund/ and then under assetBund/assetBund/; if all of these fail, it
	/// logs and returns null.
	/// </summary>
	public UnityEngine.Object LoadFromCache(string resource, System.Type t) 
	{
		UnityEngine.Object ret = Resources.Load(resource);
		if(ret == null && SmartFoxManager.wwwMainAssetBundle != null)
		{
			if(t == null)
			{
				ret = SmartFoxManager.wwwMainAssetBundle.LoadAsset(LastWord(resource));
			}
			else 
			{
				ret = SmartFoxManager.wwwMainAssetBundle.LoadAsset(LastWord(resource), t);
			}
		}
		
		if(ret == null)
		{
			ret = Resources.Load("assetBund/" + resource);
		}
		
		if(ret == null)
		{
			ret = Resources.Load("assetBund/assetBund/" + resource);
		}
		
		if(ret == null)
		{
			//sometimes a texture won't need to be loaded...
			Debug.LogError("resource loading failed:" + resource);
		}
		
		return ret;
	}

	void LoadFromCache(Renderer r)
	{
		if(Application.isEditor)
		{
			for(int i = 0; i < r.materials.Length; i++)
			{
				// Material names lose " (Instance)" and "(Clone)", so with path "Tex/" a material
				// named "Hull (Instance)" loads "Tex/Hull".
				if(r.materials[i].mainTexture == null)
					r.materials[i].mainTexture = (Texture2D) LoadFromCache(path + r.materials[i].name.Replace(" (Instance)", string.Empty).Replace("(Clone)", string.Empty), typeof(Texture2D));
			}
		}
		else
		{
			for(int i = 0; i < r.sharedMaterials.Length; i++)
			{
				if(r.sharedMaterials[i].mainTexture == null)
					r.sharedMaterials[i].mainTexture = (Texture2D) LoadFromCache(path + r.sharedMaterials[i].name.Replace(" (Instance)", string.Empty).Replace("(Clone)", string.Empty), typeof(Texture2D));
			}
		}
	}
}
