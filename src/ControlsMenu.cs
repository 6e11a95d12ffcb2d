using UnityEngine;

/// <summary>
/// The controls step of the settings wizard.
/// </summary>
public class ControlsMenu : MonoBehaviour
{
	public UIPanelManager panel;
	// State 0 = simple cockpit.
	public UIStateToggleBtn simpleCockpit;

	/// <summary>
	/// Saves the cockpit choice; on TV and Oculus this ends the settings wizard.
	/// </summary>
	public void SaveSimpleCockpit()
	{
		SmartFoxManager.Instance.simpleCockpit = simpleCockpit == null || simpleCockpit.StateNum == 0;
		SmartFoxManager.Instance.askForSettings = false;
		panel.BringIn("About");
	}
}
