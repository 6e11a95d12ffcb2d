/*
 * Graphics settings panel that loads the shadow, water, chat and label-size choices into its
 * controls and writes them back on Save. A hardware joystick can cycle through its buttons and
 * press them. Toggle state 0 means on and 1 means off, both when loading and when saving. Save
 * returns to the Settings panel, and back returns there without saving.
 */
using UnityEngine;

public class GraphicsMenu : MonoBehaviour
{
	public UISlider labelSizeSlider;
	public Color regularColor;
	public Color selectedColor;
	public GameObject allNameTags;
	public Transform labelSample;
	private int tabIndexValue = 0;
	/// <summary>
	/// Both the getter and the setter wrap through mod, so stepping past either end cycles: with 4
	/// buttons, 0 minus 1 becomes 3 and 3 plus 1 becomes 0.
	/// </summary>
	private int tabIndex
	{
		get { return mod(tabIndexValue, buttons.Length); }
		set { tabIndexValue = mod(value, buttons.Length); }
	}
	
	/// <summary>
	/// Unlike a plain %, this gives 0 to m-1 for negative x: -1 % 4 is -1, which becomes 3.
	/// </summary>
	private int mod(int x, int m)
	{
		int r = x % m;
		return r < 0 ? r + m : r;
	}
	public AutoSpriteControlBase[] buttons;

	public UIPanelManager panel;
	public UIStateToggleBtn shadow;
	public UIStateToggleBtn water;
	public UIStateToggleBtn worldchat;
	public UIStateToggleBtn planechat;
	// Use this for initialization
	void Start ()
	{
		// This is the inverse of the slider mapping in Save: a stored size of 0.6 gives a slider
		// value of 0.5.
		labelSizeSlider.Value = (SmartFoxManager.Instance.LabelSizes - 0.2f) / 0.8f;
		labelSample.localScale = Vector3.one * SmartFoxManager.Instance.LabelSizes;

		shadow.SetToggleState(QualityManager.Instance.qualityLevel.shadows != QualityManager.ShadowType.OFF ? 0 : 1);
		water.SetToggleState(QualityManager.Instance.qualityLevel.detailedWater != QualityManager.WaterType.OFF ? 0 : 1);

		worldchat.SetToggleState(SmartFoxManager.Instance.EnabledWorldChat ? 0 : 1);
		planechat.SetToggleState(SmartFoxManager.Instance.EnabledPlaneChat ? 0 : 1);
	}
	
	void OnEnable()
	{
		if(InputManager.isTV || InputManager.isOculus)
		{
			allNameTags.SetActive(false);
		}
		if(InputManager.canHaveHardwareJoystick)
		{
			tabIndex = 0;
			SelectButton();
		}
	}

	/// <summary>
	/// Toggle buttons show selection by text color and plain buttons by the OVER state, and the
	/// selected button also takes UI focus.
	/// </summary>
	void SelectButton()
	{
		foreach(AutoSpriteControlBase button in buttons)
		{
			if(button is UIStateToggleBtn)
			{
				button.spriteText.SetColor(buttons[tabIndex] == button ? selectedColor : regularColor);
			}
			else if(button is UIButton)
			{
				(button as UIButton).SetControlState(buttons[tabIndex] == button ? UIButton.CONTROL_STATE.OVER : UIButton.CONTROL_STATE.NORMAL);
			}
			if(buttons[tabIndex] == button)
			{
				UIManager.instance.FocusObject = buttons[tabIndex];
			}
		}
	}
	
	public void labelSizeChanged()
	{
		//a little larger than 0 (0.2)
		labelSample.localScale = Vector3.one * (labelSizeSlider.Value * 0.8f + 0.2f);
	}
	
	public void Save()
	{
		GameManager.Instance().PlayClick();
		QualityManager.Instance.SetShadow(shadow.StateNum == 0);
		QualityManager.Instance.SetDetailedWater(water.StateNum == 0);
		// The slider range 0 to 1 maps to a size of 0.2 to 1.0, so 0.5 gives 0.6; Max keeps the
		// size from going below 0.2.
		SmartFoxManager.Instance.LabelSizes = Mathf.Max(labelSizeSlider.Value * 0.8f + 0.2f, 0.2f);

		SmartFoxManager.Instance.EnabledWorldChat = worldchat.StateNum == 0;
		SmartFoxManager.Instance.EnabledPlaneChat = planechat.StateNum == 0;
		SmartFoxManager.Instance.SaveQuality();
		panel.BringIn("Settings");
	}

	public void OnGUI()
	{
		if(InputManager.IsOnGUIBackPressed())
		{
			GameManager.Instance().PlayClick();
			panel.BringIn("Settings");
		}
		else if(InputManager.canHaveHardwareJoystick)
		{
			if(InputManager.nextPressed())
			{
				tabIndex++;
				SelectButton();
			}
			else if(InputManager.prevPressed())
			{
				tabIndex--;
				SelectButton();
			}
			else if(InputManager.selectOnGUIPressed())
			{
				//press current button
				POINTER_INFO ptr = new POINTER_INFO();
				ptr.isTap = true;
				ptr.evt = POINTER_INFO.INPUT_EVENT.TAP;
				UIManager.instance.FocusObject = buttons[tabIndex];
				// Feeding a tap event to the focused button makes a joystick select act like
				// touching it.
				buttons[tabIndex].OnInput(ref ptr);
			}
		}
	}
}
