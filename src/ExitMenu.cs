using UnityEngine;

/// <summary>
/// The overlay at the end of a life or a match: its message and up to two choices (left and
/// right buttons), plus admin messages and the lost-network notice.
/// </summary>
public class ExitMenu : MonoBehaviour
{
	public SpriteText message;
	public UIButton leftButton;
	public UIButton rightButton;

	private enum Choice { None, RetryOrMenu, RestartOrJump, RestartOrMenu, Menu, StayOrExit }
	private Choice choice;

	private void Show(string text, Choice buttons, string left, string right)
	{
		CancelInvoke();
		choice = buttons;
		message.Text = text;
		leftButton.gameObject.SetActive(left != null);
		rightButton.gameObject.SetActive(right != null);
		if (left != null) leftButton.Text = left;
		if (right != null) rightButton.Text = right;
		gameObject.SetActive(true);
	}

	public void Hide()
	{
		CancelInvoke();
		choice = Choice.None;
		gameObject.SetActive(false);
	}

	public void MultiplayerGameOver()
	{
		Show(LanguageScript.Instance.getLanguage("YouLose"), Choice.Menu, null, LanguageScript.Instance.getLanguage("Menu"));
	}

	public void MultiplayerWin()
	{
		Show(LanguageScript.Instance.getLanguage("YouWin"), Choice.Menu, null, LanguageScript.Instance.getLanguage("Menu"));
	}

	// Single player: try the mission again or leave.
	public void GameOver(string text)
	{
		Show(text, Choice.RetryOrMenu, LanguageScript.Instance.getLanguage("Retry"), LanguageScript.Instance.getLanguage("Menu"));
	}

	// Down in a match: fly again or leave.
	public void Display(string text)
	{
		Show(text, SmartFoxManager.IsMultiplayer ? Choice.RestartOrMenu : Choice.RetryOrMenu, LanguageScript.Instance.getLanguage("Retry"), LanguageScript.Instance.getLanguage("Menu"));
	}

	/// <summary>
	/// The plane is burning: restart (left) or bail out (right). With no answer in time the plane
	/// restarts.
	/// </summary>
	public void MultiplayerAirplaneFire(string text, string left, string right, float timeOut)
	{
		Show(text, Choice.RestartOrJump, left, right);
		Invoke("LeftPressed", timeOut);
	}

	public void DisplayAdminMessage(string text)
	{
		Show(text, Choice.None, null, null);
		Invoke("Hide", 5);
	}

	public void DisplayNetwork()
	{
		Show(LanguageScript.Instance.getLanguage("ErrorConnection"), Choice.Menu, null, LanguageScript.Instance.getLanguage("Menu"));
	}

	public void DisplayExit()
	{
		Show(LanguageScript.Instance.getLanguage("MenuQuestion"), Choice.StayOrExit, LanguageScript.Instance.getLanguage("Ok"), LanguageScript.Instance.getLanguage("Menu"));
	}

	public void LeftPressed()
	{
		Choice c = choice;
		Hide();
		if (c == Choice.RetryOrMenu) GameManager.Instance().mmanager.Retry();
		else if (c == Choice.RestartOrJump || c == Choice.RestartOrMenu) Restart();
	}

	// Back on a spawn point: the match respawns the plane and the screen starts it again.
	private void Restart()
	{
		FindObjectOfType<MultiplayerScript>().RestartAirplane();
		GameManager.Instance().getSetScreen().StartGame();
	}

	public void RightPressed()
	{
		Choice c = choice;
		Hide();
		if (c == Choice.RestartOrJump)
		{
			if (SmartFoxManager.isParachuterEnabled()) GameManager.Instance().getSetScreen().InitParachuter();
			else Restart();
		}
		else if (c != Choice.None)
		{
			SmartFoxManager.Instance.Disconnect();
			GameManager.Instance().mmanager.DisplayMainMenu();
		}
	}
}
