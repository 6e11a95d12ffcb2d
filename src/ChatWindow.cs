using UnityEngine;
using System.Collections.Generic;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;

/// <summary>
/// The match's chat and event feed, and the line the player types to the world or to his team.
/// Friends' names are shown in blue, enemies' in red.
/// </summary>
public class ChatWindow : MonoBehaviour
{
	public SpriteText feed;
	public UITextField input;
	public int maxLines = 8;

	private static ChatWindow instance;
	private readonly List<string> lines = new List<string>();

	public static ChatWindow Instance()
	{
		if (instance == null) instance = FindObjectOfType<ChatWindow>();
		return instance;
	}

	public List<string> Lines { get { return lines; } }

	private static string Name(string name, bool friend)
	{
		return (friend ? "[#4080FF]" : "[#FF4040]") + name + "[#FFFFFF]";
	}

	private void Add(string line)
	{
		lines.Add(line);
		if (lines.Count > maxLines) lines.RemoveAt(0);
		feed.Text = string.Join("\n", lines.ToArray());
	}

	public void AddSystemMessage(string text) { Add(text); }
	public void AddPromotionMessage(string text) { Add("[#FFD040]" + text + "[#FFFFFF]"); }
	public void AddPlayerJoinMessage(string name, string clan, bool friend, string text) { Add(Name(name, friend) + (clan != null ? " [" + clan + "]" : string.Empty) + text); }
	public void AddPlayerLeftMessage(string name, string clan, bool friend, string text) { Add(Name(name, friend) + (clan != null ? " [" + clan + "]" : string.Empty) + text); }
	public void AddSystemIdentityMessage(string name, bool friend, string text) { Add(Name(name, friend) + text); }
	public void AddSystemDualIdentityMessage(string victim, string killer, bool victimFriend, bool killerFriend, string text, string suffix) { Add(Name(victim, victimFriend) + text + Name(killer, killerFriend) + suffix); }
	public void AddPrivChatMessage(string sender, bool friend, string msg) { Add("(team) " + Name(sender, friend) + ": " + msg); }
	public void AddChatMessage(string sender, bool friend, string msg) { Add(Name(sender, friend) + ": " + msg); }
	public void AddLevelUpMessage(string name, bool friend, int rank) { Add(Name(name, friend) + LanguageScript.Instance.getLanguage("IsNow") + Ranks.getRankName(rank)); }

	/// <summary>
	/// Shows or hides the feed and the line to type in.
	/// </summary>
	public void ChatSwitch()
	{
		feed.gameObject.SetActive(!feed.gameObject.activeSelf);
		EnableKeyboard(feed.gameObject.activeSelf);
	}

	public void EnableKeyboard(bool enable)
	{
		input.gameObject.SetActive(enable);
		if (enable) input.SetCommitDelegate(Send);
	}

	/// <summary>
	/// The typed line goes to everyone in the match, or only to the team when the team chat is
	/// chosen.
	/// </summary>
	public void Send(IKeyFocusable field)
	{
		string text = input.Text.Trim();
		if (text == string.Empty || !SmartFoxManager.IsMultiplayer) return;
		ISFSObject team = null;
		if (!GameManager.Instance().getSetScreen().IsGlobalChat())
		{
			team = new SFSObject();
			team.PutInt("t", SmartFoxManager.getAirplaneTeam());
		}
		SmartFoxManager.Connection.Send(new PublicMessageRequest(text, team, SmartFoxManager.room));
		input.Text = string.Empty;
	}
}
