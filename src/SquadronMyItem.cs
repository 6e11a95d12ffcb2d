/*
 * Component that stores a member's ids, a button and three text labels.
 */
using UnityEngine;

public class SquadronMyItem : MonoBehaviour {
	public string userid;
	public string clanrankid;	
	public UIButton button;
	
	public SpriteText rankNumber;
	public SpriteText playerName;
	public SpriteText rankName;
}
