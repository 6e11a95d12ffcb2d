using UnityEngine;

/// <summary>
/// A coloured warning line on screen for a few seconds.
/// </summary>
public class WarningMessages : MonoBehaviour
{
	public SpriteText text;

	public void setText(string message, Color color, int seconds)
	{
		CancelInvoke("Hide");
		text.Text = message;
		text.SetColor(color);
		text.gameObject.SetActive(true);
		Invoke("Hide", seconds);
	}

	public void Hide()
	{
		text.Text = string.Empty;
		text.gameObject.SetActive(false);
	}
}
