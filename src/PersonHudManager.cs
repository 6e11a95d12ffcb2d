/*
 * Sets up the on-foot HUD: joysticks, fire button and text, target overlay and map. SetScreen is
 * looked up from "cameraHolder" on first need, and most choices branch on whether its HUD type is
 * fpsHud.
 */
using UnityEngine;

public class PersonHudManager : MonoBehaviour {

	public PackedSprite map;
	public PackedSprite mapEnemy;
	public Transform joystickHud;
	public SpriteText fireText;

	public GameObject targetHud;

	
	public Joystick leftJoystick;
	public Joystick rightJoystick;
	
	private SetScreen mycamera;

	public GameObject fireButton;
	public GameObject fireButtonText;

	void Awake () {
		joystickHud.gameObject.SetActiveRecursively(true);
		if (SmartFoxManager.IsConnected())
		{
			fireText.gameObject.SetActiveRecursively(true);
			Vector3 position = fireText.transform.localPosition;
			position.y = -301.2715f;
			position.x = 385.223f;
			fireText.transform.localPosition = position;
		}
		else
			fireText.gameObject.SetActiveRecursively(false);
		
		if (mycamera == null)
			mycamera = GameObject.Find("cameraHolder").GetComponent<SetScreen>();
		
		// The fire text shows only in the fpsHud layout; the right stick also needs
		// displayScreenJoystickForNonAirplane.
		fireButtonText.active = mycamera.hudManager.HudType == CustomHudManager.HudTypeEnum.fpsHud;
		rightJoystick.gameObject.SetActiveRecursively(mycamera.hudManager.HudType == CustomHudManager.HudTypeEnum.fpsHud
		                                              && SmartFoxManager.Instance.displayScreenJoystickForNonAirplane);
	}
	
	
	public void setCloseUp(bool isCloseUp)
	{
		// With InputManager.isOculus set, both this and SetSingleJoystickActive leave the HUD
		// untouched.
		if (InputManager.isOculus)
			return;
		SmartFoxManager.Log("isCloseup was:" + isCloseUp);
		targetHud.active = isCloseUp;
		SetSingleJoystickActive(isCloseUp);
	}
	
	public void setTransparent(bool transparent)
	{
	}
	
	public void initHud()
	{
		// Multiplayer players whose "type" variable is "b" get the enemy map; everyone else,
		// including single player, gets the normal one.
		if (SmartFoxManager.IsMultiplayer && SmartFoxManager.Connection.MySelf.GetVariable("type").GetStringValue () == "b")
		{
			mapEnemy.gameObject.SetActiveRecursively(true);
			map.gameObject.SetActiveRecursively(false);
		}
		else
		{
			mapEnemy.gameObject.SetActiveRecursively(false);
			map.gameObject.SetActiveRecursively(true);
		}
	}

	public void SetSingleJoystickActive(bool active)
	{
		if (InputManager.isOculus)
			return;
		
		if (mycamera == null)
			mycamera = GameObject.Find("cameraHolder").GetComponent<SetScreen>();
		
		// In fpsHud the active argument is ignored: both sticks follow the display setting and
		// only the fire text shows.
		if (mycamera.hudManager.HudType == CustomHudManager.HudTypeEnum.fpsHud)
		{
			leftJoystick.gameObject.SetActiveRecursively(SmartFoxManager.Instance.displayScreenJoystickForNonAirplane ? true : false);
			rightJoystick.gameObject.SetActiveRecursively(SmartFoxManager.Instance.displayScreenJoystickForNonAirplane ? true : false);
			fireButton.active = false;
			fireButtonText.active = true;
		}
		else
		{
			// Otherwise active drives the fire button and the left stick, the left stick also
			// needing the display setting, and the right stick stays off.
			fireButton.active = active;
			fireButtonText.active = false;
			leftJoystick.gameObject.SetActiveRecursively(SmartFoxManager.Instance.displayScreenJoystickForNonAirplane ? active : false);
			rightJoystick.gameObject.SetActiveRecursively(SmartFoxManager.Instance.displayScreenJoystickForNonAirplane ? false : false);
		}
	}
}
