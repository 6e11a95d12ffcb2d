/*
 * Shows a promo panel in Spanish or English and handles its two buttons, both of which return the
 * panel manager to "Menu".
 */
using UnityEngine;

public class OrcsAds : MonoBehaviour 
{
	public static string purchasesiteandroid = "http://downloads.example/projects/game";
	
	public UIPanelManager panel;

	public GameObject spanish;
	public GameObject english;

	public void OnEnable()
	{
		gameObject.SetActive(true);

		if (LanguageScript.Instance.defaultLanguage == "es")
		{
				spanish.SetActiveRecursively(true);
				english.SetActiveRecursively(false);
		}
		else
		{
				english.SetActiveRecursively(true);
				spanish.SetActiveRecursively(false);
		}
	}
	
	public void Download()
	{
		Debug.Log ("download");
		// The counter starts at 0 when the key is absent, so the first click stores 1.
		PlayerPrefs.SetInt("orcsdownload", PlayerPrefs.GetInt("orcsdownload", 0)+1);
		PlayerPrefs.Save();
		panel.BringIn("Menu");
		InputManager.OpenURL(purchasesiteandroid);
	}
	public void HideMe()
	{
		panel.BringIn("Menu");
	}
}
