using UnityEngine;

/// <summary>
/// A mode's description panel at the start of a match. Closing it marks it as read (a PlayerPrefs
/// key named after the panel) and shows the next one.
/// </summary>
public class ModeDescription : MonoBehaviour
{
	public void Close()
	{
		PlayerPrefs.SetInt(GetType().Name, 1);
		PlayerPrefs.Save();
		gameObject.SetActive(false);
		MultiplayerScript match = FindObjectOfType<MultiplayerScript>();
		if (match != null) match.DisplayNextTutorial();
	}
}
