/*
 * Gives the menu the same 4:3-relative horizontal stretch as the airplane selection screen. On
 * Awake it hands mainMenu to GameManager and then notifies mmanager. DisplayMainMenu reactivates
 * the menu object.
 */
using UnityEngine;
public class ScaleMenu: MonoBehaviour
{
	private float h;
	private float w;
	public MainMenu mainMenu;
	void Awake ()
	{
		h = Screen.height;
		w = Screen.width;
		if (!InputManager.isOculus)
		{
			transform.localScale = new Vector3(w / h / standardRatio, 1, 1);
		}
		GameManager.Instance().MainMenuLoaded(mainMenu);
		GameManager.Instance().mmanager.MainMenuLoaded();
	}
	public void DisplayMainMenu()
	{
		mainMenu.gameObject.SetActive(true);
	}
	static float standardRatio = 4.0f/3.0f;
	void Update()
	{
		if (InputManager.isOculus)
			return;
		// Rescales only when the window size has changed since the last check.
		if (h != Screen.height || w != Screen.width)
		{
			h = Screen.height;
			w = Screen.width;
			transform.localScale = new Vector3(w / h / standardRatio, 1, 1);
		}
	}
}
