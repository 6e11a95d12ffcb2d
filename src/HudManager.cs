using UnityEngine;

/// <summary>
/// The airplane's cockpit HUD: map, speed, fire label, stick and target marker.
/// </summary>
public class HudManager : MonoBehaviour
{
	public PackedSprite map;
	public PackedSprite mapEnemy;
	public PackedSprite speedometer;
	public SpriteText fireText;
	public Joystick leftJoystick;
	public GameObject targetHud;

	public void InitHud()
	{
		// Players of side "b" get the enemy map.
		bool enemySide = SmartFoxManager.IsMultiplayer && SmartFoxManager.Connection.MySelf.GetVariable("type").GetStringValue() == "b";
		mapEnemy.gameObject.SetActive(enemySide);
		map.gameObject.SetActive(!enemySide);
		leftJoystick.gameObject.SetActive(SmartFoxManager.Instance.displayScreenJoystick && !InputManager.isOculus);
	}

	public void setCloseUp(bool isCloseUp)
	{
		if (InputManager.isOculus) return;
		targetHud.SetActive(isCloseUp);
	}

	public void setTransparent(bool transparent)
	{
		Color c = transparent ? new Color(1, 1, 1, 0.4f) : Color.white;
		map.color = c;
		speedometer.color = c;
	}
}
