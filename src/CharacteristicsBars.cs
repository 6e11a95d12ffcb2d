using UnityEngine;

/// <summary>
/// A stat bar of the hangar: value out of max, in segments.
/// </summary>
public class CharacteristicsBars : MonoBehaviour
{
	public GameObject[] segments = new GameObject[0];
	public SpriteText label;

	public void setBars(int value, int max)
	{
		// Each segment stands for an equal share of max; e.g. 3 of 6 with 10 segments lights 5.
		int lit = max <= 0 ? 0 : Mathf.RoundToInt(segments.Length * Mathf.Clamp01((float)value / max));
		for (int i = 0; i < segments.Length; i++)
		{
			segments[i].SetActive(i < lit);
		}
		if (label != null) label.Text = value + "/" + max;
	}
}
