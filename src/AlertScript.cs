using UnityEngine;
using System;

/// <summary>
/// A modal OK or OK/Cancel dialog. The handlers added for one showing fire once and are then
/// dropped; showing it again drops those of the showing it replaces.
/// </summary>
public class AlertScript : MonoBehaviour
{
	public SpriteText lbAlert;
	public GameObject cancelButton;
	public event Action accepted;
	public event Action canceled;

	public bool Visible { get { return gameObject.activeSelf; } }

	public void ShowAlert(bool okCancel, string text)
	{
		accepted = null;
		canceled = null;
		lbAlert.Text = text;
		cancelButton.SetActive(okCancel);
		gameObject.SetActive(true);
	}

	public void OkPressed()
	{
		Action handler = accepted;
		Close();
		if (handler != null) handler();
	}

	public void CancelPressed()
	{
		Action handler = canceled;
		Close();
		if (handler != null) handler();
	}

	private void Close()
	{
		accepted = null;
		canceled = null;
		gameObject.SetActive(false);
	}
}
