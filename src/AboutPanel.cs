/*
 * Shows the credits text when the panel is enabled and returns to the menu when the back input is
 * detected, or the GUI select input when a hardware joystick is possible. OnGUI polls these inputs
 * on every GUI event.
 */
using UnityEngine;

public class AboutPanel : MonoBehaviour {
	
	public SpriteText text;
	
	public void OnEnable() {
		// The text is rebuilt on every enable and overwrites whatever the SpriteText held; each \n
		// starts a new line.
		text.Text = "Dogfight Elite \nAn Solmevik Game\nhttp://www.solmevik.example\ninfo@solmevik.example\n\nProject Lead:\nMartin Holloway\n\nGraphics:\nRafael Ostrander\nMartin Holloway\n\nSoundtrack By:\nTonefield Audio\n\nTranslations\nFrench by: Claude Merrin\nDutch by: Pieter Lindqvist\nPortuguese by: Tiago Serrano\nItaliano by:Greyharbor and Luca Fontanelli\ninfo@solmevik.example\nhttp://www.dogfightelite.example";
	}
	
	public void OkPressed() {
		GameManager.Instance().BringIn("Menu");
	}
	
	/// <summary>
	/// The return after each OkPressed stops one GUI pass from calling BringIn twice.
	/// </summary>
	public void OnGUI() {
		if(InputManager.IsBackPressed()) {
			OkPressed();
			return;
		}
		
		if(InputManager.canHaveHardwareJoystick && InputManager.selectOnGUIPressed()) {
			OkPressed();
			return;
		}
	}
}
