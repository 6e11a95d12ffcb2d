using UnityEngine;
using System;

/// <summary>
/// The on-screen keyboard for TV and game pads: each key button types its own text into the field,
/// Done closes the keyboard.
/// </summary>
public class KeyboardManager : MonoBehaviour
{
	public event Action OnKeyboardDone;
	public GameObject keyboard;
	public UIButton[] keys = new UIButton[0];

	private UITextField field;

	void Awake()
	{
		foreach (UIButton key in keys)
		{
			key.AddValueChangedDelegate(TypeKey);
		}
	}

	public void ShowKeyboard(UITextField target)
	{
		field = target;
		keyboard.SetActive(true);
		SmartFoxManager.displayKeyboard = true;
	}

	public void HideKeyboard()
	{
		field = null;
		keyboard.SetActive(false);
		SmartFoxManager.displayKeyboard = false;
	}

	private void TypeKey(IUIObject key)
	{
		if (field != null) field.Text += ((UIButton)key).Text;
	}

	public void BackspacePressed()
	{
		if (field != null && field.Text.Length > 0) field.Text = field.Text.Substring(0, field.Text.Length - 1);
	}

	public void DonePressed()
	{
		HideKeyboard();
		if (OnKeyboardDone != null) OnKeyboardDone();
	}
}
