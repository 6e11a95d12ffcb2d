/*
 * Keyboard settings screen whose OK saves the simple cockpit on Oculus and TV and otherwise moves
 * on to the Movement panel. Back returns to Settings unless SmartFoxManager is asking for
 * settings.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class KeyboardScreen : MonoBehaviour
{
	public UIPanelManager panel;
	private int tabIndexValue = 0;
	private int tabIndex
	{
		get { return mod(tabIndexValue, myButtons.Count); }
		set { tabIndexValue = mod(value, myButtons.Count); }
	}
	
	/// <summary>
	/// Returns 0 for an empty list instead of dividing by zero; otherwise it wraps negatives into 0
	/// to m-1.
	/// </summary>
	private int mod(int x, int m)
	{
		if(m == 0)
		{
			return 0;
		}
		int r = x % m;
		return r < 0 ? r + m : r;
	}
	
	private List<AutoSpriteControlBase> myButtons;
	/// <summary>
	/// Scales from a 480 by 320 layout to the screen: at 960 by 640 the OK button sits at 800,560
	/// with a size of 80 by 60.
	/// </summary>
	private float CalcWidth(float width)
	{
		return width * Screen.width / 480f;
	}
	private float CalcHeight(float height)
	{
		return height * Screen.height / 320f;
	}
	public AutoSpriteControlBase[] buttons;
	public ControlsMenu controlsmenu;
	public GUISkin skin;
	public void OnEnable()
	{
		myButtons = new List<AutoSpriteControlBase>(buttons);
		tabIndex = 0;
		SelectButton();
	}
	
	public void SelectButton()
	{
		foreach(AutoSpriteControlBase button in myButtons)
		{
			if(button is UIButton)
			{
				(button as UIButton).SetControlState(myButtons[tabIndex] == button ? UIButton.CONTROL_STATE.OVER : UIButton.CONTROL_STATE.NORMAL);
			}
			
			if(myButtons[tabIndex] == button)
			{
				UIManager.instance.FocusObject = myButtons[tabIndex];
			}
		}
	}

	public void OkPress()
	{
		//last screen in tv and oculus
		if(InputManager.isOculus || InputManager.isTV)
		{
			controlsmenu.SaveSimpleCockpit();
		}
		else
		{
			panel.BringIn("Movement");
		}
	}
	
	public void OnGUI()
	{
		if(InputManager.IsBackPressed() && !SmartFoxManager.Instance.askForSettings)
		{
			panel.BringIn("Settings");
			return;
		}
		GUI.skin = skin;
		// With buttons assigned, only the select key confirms; otherwise an immediate-mode OK
		// button is drawn, and either that button or select confirms.
		if(buttons != null && buttons.Length > 0)
		{
			if(InputManager.selectOnGUIPressed())
			{
				OkPress();
			}
		}
		else if(InputManager.selectOnGUIPressed() || GUI.Button(new Rect(CalcWidth(400), CalcHeight(280), CalcWidth(40), CalcHeight(30)), LanguageScript.Instance.getLanguage("ok")))
		{
			OkPress();
		}
	}
}
