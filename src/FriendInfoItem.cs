/*
 * Unity component that only stores one friend entry's fields and display widgets.
 */
using UnityEngine;

public class FriendInfoItem : MonoBehaviour {
	public bool accepted;
	public string userid;
	public UIButton button;
	public string pilotName;
	public SpriteText playerName;
	public SpriteText ranking;
	public string clanname;
	public string rankName;
}
