/*
 * Component that stores a squadron's identifiers, display text, button, open flag and minimum
 * rank.
 */
using UnityEngine;

public class SquadronItem : MonoBehaviour {
	public string clanid;
	public SpriteText rank;
	public string url;
	public UIButton button;
	
	public SpriteText squadronName;
	public string description;
	
	public bool isOpen = true;
	
	public int minRank = 1;
}
