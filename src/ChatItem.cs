using UnityEngine;

/// <summary>
/// One row of the menu chat: the line itself (tap it for the Info button), and the Info and
/// Report buttons of its writer.
/// </summary>
public class ChatItem : MonoBehaviour
{
	public UIButton msg;
	public UIButton infoBt;
	public UIButton rejectBt;
	public string userid;

	public void SetItem(string user, string userid, string message, int msgtype, int secondsAgo)
	{
		SetItem(user, userid, message, msgtype, secondsAgo, "-1");
	}

	/// <summary>
	/// Player lines read "name: text"; the game's own lines (APP) stand alone, in yellow.
	/// </summary>
	public void SetItem(string user, string userid, string message, int msgtype, int secondsAgo, string clanid)
	{
		this.userid = userid;
		msg.Text = (msgtype == (int)SmartFoxManager.msgtypes.APP ? message : user + ": " + message) + " (" + Ago(secondsAgo) + ")";
		msg.Color = msgtype == (int)SmartFoxManager.msgtypes.APP ? Color.yellow : Color.white;
		msg.Data = infoBt;
		infoBt.Data = this;
		infoBt.gameObject.SetActive(false);
		rejectBt.gameObject.SetActive(false);
	}

	private static string Ago(int seconds)
	{
		if (seconds < 60) return seconds + "s";
		if (seconds < 3600) return seconds / 60 + "m";
		return seconds / 3600 + "h";
	}
}
