/*
 * Sets up the tank HUD on Awake. It turns on the joystick HUD, picks which map sprite is shown
 * from the player's SmartFox "type" variable, and shows or hides both on-screen joysticks from one
 * SmartFoxManager setting. setTransparent dims or restores the target marker.
 */
using UnityEngine;

public class TankHudManager : MonoBehaviour
{
		public PackedSprite map;
		public PackedSprite mapEnemy;
		public Transform joystickHud;
		public Transform targetGUI;
		public Joystick leftJoystick;
		public Joystick rightJoystick;

		void Awake ()
		{
				InitHud ();
		}

		public void InitHud ()
		{

				joystickHud.gameObject.SetActiveRecursively (true);
				// Only a multiplayer player whose "type" variable is "b" gets the enemy map.
				// Single player and every other type get the normal map, so exactly one of the two
				// maps is active.
				if (SmartFoxManager.IsMultiplayer && SmartFoxManager.Connection.MySelf.GetVariable ("type").GetStringValue () == "b") {
						mapEnemy.gameObject.SetActiveRecursively (true);
						map.gameObject.SetActiveRecursively (false);
				} else {
						mapEnemy.gameObject.SetActiveRecursively (false);
						map.gameObject.SetActiveRecursively (true);
				}
				
				leftJoystick.gameObject.SetActiveRecursively (SmartFoxManager.Instance.displayScreenJoystickForNonAirplane);

				rightJoystick.gameObject.SetActiveRecursively (SmartFoxManager.Instance.displayScreenJoystickForNonAirplane);
		}

		public void setCloseUp (bool isCloseUp)
		{
				
		}

		public void setTransparent (bool transparent)
		{
				if (Application.isEditor) {
						// In the editor, Renderer.material edits this renderer's own material copy
						// and leaves the shared asset as it was. In builds, sharedMaterial is
						// edited, which changes every renderer that uses it. Alpha is 0.4 when
						// transparent and 1.0 otherwise.
						Color sharedColor = targetGUI.GetComponent<Renderer>().material.color;
						sharedColor.a = transparent ? 0.4f : 1.0f;
						targetGUI.GetComponent<Renderer>().material.color = sharedColor;
				} else {
						Color sharedColor = targetGUI.GetComponent<Renderer>().sharedMaterial.color;
						sharedColor.a = transparent ? 0.4f : 1.0f;
						targetGUI.GetComponent<Renderer>().sharedMaterial.color = sharedColor;
				}
			
		}

}
