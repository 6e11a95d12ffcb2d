using UnityEngine;

/// <summary>
/// A stat bar of the hangar: value out of max, in segments. Its button asks the menu to upgrade
/// the stat it shows.
/// </summary>
public class CharacteristicsBars : MonoBehaviour
{
	public GameObject[] segments = new GameObject[0];
	public SpriteText label;
	// The stat's key in the catalogue records (speed, man, arm, bomb, fuel, damage, distance,
	// reload, parachute, weapon) and the menu that sells it.
	public string characteristic;
	public AirplaneSelectionMenu menu;

	private int value, max;

	public void setBars(int value, int max)
	{
		this.value = value;
		this.max = max;
		// Each segment stands for an equal share of max; e.g. 3 of 6 with 10 segments lights 5.
		int lit = max <= 0 ? 0 : Mathf.RoundToInt(segments.Length * Mathf.Clamp01((float)value / max));
		for (int i = 0; i < segments.Length; i++)
		{
			segments[i].SetActive(i < lit);
		}
		if (label != null) label.Text = value + "/" + max;
	}

	public void UpgradePressed()
	{
		menu.confirmPurchasePopup(characteristic, value, max);
	}
}
