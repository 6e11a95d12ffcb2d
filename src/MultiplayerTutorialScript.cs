using UnityEngine;

/// <summary>
/// A mode's description shown in the world (Oculus): closing it marks it as read and shows the
/// next one.
/// </summary>
public class MultiplayerTutorialScript : MonoBehaviour
{
	public SpriteText title;
	public SpriteText body;
	public Renderer image;

	private string prefsKey;

	public void ShowAlert(string key, string titleText, string bodyText, string imageResourcePath)
	{
		prefsKey = key;
		title.Text = titleText;
		body.Text = bodyText;
		image.material.mainTexture = (Texture)GameManager.Instance().LoadFromCache(imageResourcePath, typeof(Texture2D));
		gameObject.SetActive(true);
	}

	public void OkPressed()
	{
		PlayerPrefs.SetInt(prefsKey, 1);
		PlayerPrefs.Save();
		gameObject.SetActive(false);
		MultiplayerScript match = FindObjectOfType<MultiplayerScript>();
		if (match != null) match.DisplayNextTutorial();
	}
}
