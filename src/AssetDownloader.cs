using UnityEngine;
using System;
using System.Collections;

/// <summary>
/// Downloads the main asset bundle at start and keeps it in SmartFoxManager.wwwMainAssetBundle.
/// </summary>
public class AssetDownloader : MonoBehaviour
{
	public static event Action OnReady;
	public static event Action<float> OnProgress;
	public static event Action<string> OnError;

	public const string mainBundlePath = "/assetbundles/main.unity3d";

	private static AssetDownloader instance;

	public static AssetDownloader Instance
	{
		get
		{
			if (instance == null)
			{
				GameObject go = new GameObject("AssetDownloader");
				DontDestroyOnLoad(go);
				instance = go.AddComponent<AssetDownloader>();
			}
			return instance;
		}
	}

	public void BeginDownload()
	{
		StartCoroutine(Download());
	}

	IEnumerator Download()
	{
		WWW www = new WWW(SmartFoxManager.parentUrl + mainBundlePath);
		// Progress is reported each frame once the first bytes have arrived.
		while (!www.isDone)
		{
			if (www.progress > 0 && OnProgress != null) OnProgress(www.progress);
			yield return null;
		}
		if (!string.IsNullOrEmpty(www.error))
		{
			if (OnError != null) OnError(www.error);
			yield break;
		}
		SmartFoxManager.wwwMainAssetBundle = www.assetBundle;
		if (OnProgress != null) OnProgress(1);
		if (OnReady != null) OnReady();
	}
}
