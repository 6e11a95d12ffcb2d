/*
 * Stores a timeout and forwards message text to the shared warnings display.
 */
using UnityEngine;

public class PopupMessage : MonoBehaviour 
{
	public Color popupColor = Color.white;

	public void Awake()
	{
		useGUILayout = false;
	}
	private int timeout;
	public void hideMe()
	{
		// Hides only after setText gave a nonzero timeout.
		if (timeout == 0)
			return;
		gameObject.SetActive (false);
	}
	
	public void setText(string text,int t)
	{
		timeout = t;
		GameManager.Instance().mmanager.warnings.setText(text, popupColor, t);
	}
}
