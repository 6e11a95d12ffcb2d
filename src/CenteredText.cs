using UnityEngine;

/// <summary>
/// The big banner in the middle of the screen at the start of a match or mode; it hides itself.
/// </summary>
public class CenteredText : MonoBehaviour
{
	public SpriteText text;
	public float seconds = 4;

	public void SetTextAndBegin(string message)
	{
		SetTextAndBegin(message, Color.white);
	}

	public void SetTextAndBegin(string message, Color color)
	{
		CancelInvoke("Hide");
		text.Text = message;
		text.SetColor(color);
		gameObject.SetActive(true);
		Invoke("Hide", seconds);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}
}
