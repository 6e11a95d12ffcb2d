/*
 * Drives the pilot profile screen: it shows the player's stats, lets them rename their pilot, and
 * runs a world chat and a squadron chat over HTTP polling. OnEnable builds the button order for
 * controller navigation, posts welcome lines and schedules LoadingChat. LoadingChat calls
 * getStartID, which reads the session cursors and then starts the getMessages loop. The loop polls
 * every five seconds and fills both scroll lists. Sending, reporting and row selection share the
 * chat line lists, the upTo cursors and the ignoringClicks and gettingMessage flags.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

using UnityEngine;
using UnityEngine.UI;

public class ProfileEnter : MonoBehaviour 
{
	/// <summary>
	/// Set from the getStartChat response. It is static, so every instance shares it.
	/// </summary>
	private static int waitSeconds = 0;

  	private static String getStartChatURL = SmartFoxManager.parentUrl + "/management/chat/getStartChat.php";
	private static String sendURL = SmartFoxManager.parentUrl + "/management/chat/sendMessage.php";
	private static String sendReportURL = SmartFoxManager.parentUrl + "/management/chat/sendReport.php";
	private static String getURL = SmartFoxManager.parentUrl + "/management/chat/getChat.php";

    
	public Color originalColor;
    public Color changedColor;

	public GameObject shareBt;

	public UIButton sendBt;
	public UIButton sendClanBt;

	public UIButton btChat;
	public UIButton btSquadronChat;

	public GameObject buyBt;

	public GameObject forumBt;

	public ProfileSearch profileSearch;

	// Pilot info
	public AutoSpriteControlBase insertionButton;
	public AutoSpriteControlBase[] buttons;
	public AutoSpriteControlBase[] pilotButtons;
	public AutoSpriteControlBase[] editButtons;
	public List<AutoSpriteControlBase> myButtons;
	public GameObject editPanel;
	public GameObject pilotPanel;
	public UITextField pilotName;
	public SpriteText lbEmail;
	public SpriteText lbName;
	public SpriteText lbRankName;
	public SpriteText lbSquadronName;
	public SpriteText lbSavings;
	public SpriteText lbRanking2;
	public SpriteText lbSquadronRanking2;

	public SpriteText lbKills2;
	public SpriteText lbHangars2;
	public SpriteText lbDeaths2;
	public SpriteText lbWon2;

	public MainMenu menu;
	public UIPanelManager panel;

	public UIScrollList scrollList;
	public UIScrollList clanScrollList;

	// global and squadron panels

	public GameObject globalTab;
	public GameObject squadronTab;

	public GameObject chatItem;

	public UIButton titleSquadronBt;

	public GUISkin myskin;

	private List<string> chatLines;
    private List<string> clanChatLines;

	private Font cinemaFont;
	
	public UITextField formMessage;
    public UITextField formClanMessage;
	
	/// <summary>
	/// Newest world message id seen. It stays null until getStartID fills it, and getMessages does
	/// nothing while it is null.
	/// </summary>
	private string upTo;
    private string clanChatUpTo = "0";

	/// <summary>
	/// Cursor for non-USER world messages. OnEnable resets it to "0" so a new session asks for
	/// status lines from the start.
	/// </summary>
	private string statusUpTo;
    private string clanStatusUpTo = "0";

	private KeyboardManager osk; // software keyboard	
	private Texture2D videoTexture;
	
	private UITextField focusField; // field currently being updated by android dialog
	
	private bool globalChat = true;
	private string report;
	/// <summary>
	/// Set for two seconds after a report is sent. While set, focus, commit, connect and row-click
	/// handlers return early.
	/// </summary>
	private bool ignoringClicks;
	private string reportInfo = string.Empty;

	private bool sendingReport;
	/// <summary>
	/// Only one getMessages request runs at a time; other calls wait until this is cleared.
	/// </summary>
	private bool gettingMessage;

	private int tabIndexValue;
	/// <summary>
	/// Wraps any stored or assigned value into 0..myButtons.Count-1, so OnGUI can step past either
	/// end freely.
	/// </summary>
	private int tabIndex
	{
		get { return mod(tabIndexValue, myButtons.Count); }
		set { tabIndexValue = mod(value, myButtons.Count); }
	}

	/// <summary>
	/// Modulo that never returns a negative value. For example, mod(-1, 5) gives -1 % 5 = -1, then
	/// -1 + 5 = 4. A zero m throws DivideByZeroException.
	/// </summary>
	private int mod(int x, int m)
	{
		int r = x % m;
		return r < 0 ? r + m : r;
	}

	private UIButton tempBt;
    private UIButton reportbt;

	private void OnEnable()
	{
		if (!SmartFoxManager.allowPurchases)
		{
			buyBt.SetActive(false);
		}

		if (!SmartFoxManager.allowForum)
		{
			forumBt.SetActive(false);
		}

        statusUpTo = clanStatusUpTo = "0";

		lbName.Text = SmartFoxManager.Instance.gamePlayer;

		gettingMessage = false;
		ignoringClicks = false;

		chatLines = new List<string> ();
		clanChatLines = new List<string>();

		// Copies the inspector order, so the later Remove and Insert calls do not change the
		// serialized array.
		myButtons = new List<AutoSpriteControlBase>(buttons);

		formMessage.Text = LanguageScript.Instance.getLanguage("PushToChat");
		// The placeholder "PushToChat" text doubles as a marker: focus clears it, and sendMessage
		// refuses to send it.
		formMessage.resetUponLoading = true;

		formMessage.SetCommitDelegate(MyCommitDelegate);
		formMessage.AddFocusDelegate(MyFocusDelegate);

		formClanMessage.Text = LanguageScript.Instance.getLanguage("PushToChat");
		formClanMessage.resetUponLoading = true;

		formClanMessage.SetCommitDelegate(MyCommitDelegate);
		formClanMessage.AddFocusDelegate(MyFocusDelegate);

		btChat.Color = originalColor;
		btChat.spriteText.Color = originalColor;
		btSquadronChat.Color = originalColor;
		btSquadronChat.spriteText.Color = originalColor;

		// SelectWorldChat runs before the welcome lines are added, so they land in the world list
		// that is shown.
		SelectWorldChat();

		// Each line is inserted at position 0 with Data "0", so it is a plain notice rather than a
		// clickable user row.
		IUIListObject item = scrollList.CreateItem(chatItem, 0, true);
		item.Data = "0";
		ChatItem chat = item.gameObject.GetComponent<ChatItem>();
		chat.msg.Text = LanguageScript.Instance.getLanguage("WelcomeChat");

		item = scrollList.CreateItem(chatItem, 0, true);
		item.Data = "0";
		chat = item.gameObject.GetComponent<ChatItem>();
		chat.msg.Text = LanguageScript.Instance.getLanguage("PickZone");

		item = scrollList.CreateItem(chatItem, 0, true);
		item.Data = "0";
		chat = item.gameObject.GetComponent<ChatItem>();
		chat.msg.Text = LanguageScript.Instance.getLanguage("ChatReminder");
	
		// Chat starts one second later; OnDisable cancels this if the screen closes first.
		Invoke("LoadingChat", 1.0f);

		// The editor buttons are taken out of navigation and the pilot buttons are put in before
		// insertionButton, which gives the normal, non-editing layout.
		RemoveButtons(editButtons);
		editPanel.SetActive(false);
		AddButtonsAt(insertionButton, pilotButtons);
		pilotPanel.SetActive(true);

		LoadServers();

		// tabIndex must be set after myButtons is built, because its setter divides by the list
		// count.
		tabIndex = 0;
		SelectButton();

		if (InputManager.isTV)
		{
			formMessage.customKeyboard = true;
			formClanMessage.customKeyboard = true;
		}
		
		if (SmartFoxManager.useCustomKeyboard)
		{
			this.osk = FindObjectOfType (typeof(KeyboardManager)) as KeyboardManager;
			this.osk.OnKeyboardDone += KeyboardDone;
			
			// have to have it so we can find out when we're ready to send due to it not firing when the custom keyboard is displayed
			formMessage.customKeyboard = true;
			formClanMessage.customKeyboard = true;
		}

		showShareBt();
	}

	private void showShareBt()
	{
		shareBt.SetActive(false);
	}

	/// <summary>
	/// Removes by reference, and an entry that is not in the list is ignored. Navigation only ever
	/// works on myButtons, not on the arrays.
	/// </summary>
	private void RemoveButtons(AutoSpriteControlBase[] buttons)
	{
		foreach (AutoSpriteControlBase button in buttons)
		{
			myButtons.Remove(button);
		}
	}

	private void AddButtonsAt(AutoSpriteControlBase insertionButton, AutoSpriteControlBase[] buttons)
	{
		// Removing first keeps a button from appearing twice. If insertionButton is not in the
		// list, IndexOf returns -1 and InsertRange throws.
		RemoveButtons(buttons);
		myButtons.InsertRange(myButtons.IndexOf(insertionButton), buttons);
	}

	/// <summary>
	/// Puts the selected entry in OVER state and all other buttons in NORMAL. Keyboard focus goes
	/// to the selected entry even if it is not a UIButton.
	/// </summary>
	public void SelectButton()
	{
		foreach (AutoSpriteControlBase asc in myButtons)
		{
			UIButton button = asc as UIButton;
			if (button != null)
			{
				button.SetControlState(myButtons[tabIndex] == button ? UIButton.CONTROL_STATE.OVER : UIButton.CONTROL_STATE.NORMAL);
			}
			if (myButtons[tabIndex] == asc)
			{
				UIManager.instance.FocusObject = myButtons[tabIndex];
			}
		}
	}
	
	public void KeyboardDone()
	{
		osk.HideKeyboard ();
	}

	public void OnDisable()
	{
		if (osk != null)
		{
			osk.OnKeyboardDone -= KeyboardDone;
			osk.HideKeyboard();
		}

		// Empties the transcripts and both lists, so a report after re-entry only holds lines
		// received in the new session.
		chatLines.Clear ();
		clanChatLines.Clear ();

		scrollList.ClearList (true);
		clanScrollList.ClearList (true);

		formMessage.RemoveFocusDelegate (MyFocusDelegate);
		formMessage.RemoveCommitDelegate (MyCommitDelegate);
		formClanMessage.RemoveFocusDelegate(MyFocusDelegate);
		formClanMessage.RemoveCommitDelegate(MyCommitDelegate);

		this.CancelInvoke("LoadingChat");
	}

	public void SelectWorldChat()
	{
		globalChat = true;

		globalTab.SetActive (true);
		squadronTab.SetActive (false);

		btChat.Color = originalColor;
		btChat.spriteText.Color = originalColor;
	}

	public void SelectSquadronChat()
	{
		// Without a squadron (-1), a notice goes into the world list and the world tab stays
		// active.
		if (SmartFoxManager.Instance.myClanId == -1)
		{
			IUIListObject item = scrollList.CreateItem(chatItem, 0, true);
			item.Data = "0";
			ChatItem chat = item.gameObject.GetComponent<ChatItem>();
			chat.msg.Text = LanguageScript.Instance.getLanguage("YouDontBelongToSquad");
			return;
		}

		globalChat = false;
		
		globalTab.SetActive (false);
		squadronTab.SetActive (true);

		// Restores the tab colour that getMessages changes when squadron messages arrive while the
		// world tab is open.
		btSquadronChat.Color = originalColor;
		btSquadronChat.spriteText.Color = originalColor;
	}

	private void MyFocusDelegate(UITextField field)
	{
		if (ignoringClicks)
		{
			return;
		}
		
		// Clears the field only when it still holds the placeholder, so text the user typed
		// survives a refocus.
		if (field == formMessage && formMessage.Text == LanguageScript.Instance.getLanguage("PushToChat")) 
		{
			formMessage.Text = string.Empty;
		}

		if (field == formClanMessage && formClanMessage.Text == LanguageScript.Instance.getLanguage("PushToChat")) 
		{
			formClanMessage.Text = string.Empty;
		}
		
		StartCoroutine(Displaykeyboard(field));
	}

	/// <summary>
	/// With an on-screen keyboard the field is simply handed over. Otherwise it polls every half
	/// second until no key is held, so the key press that caused the focus is not typed, and then
	/// switches the field to native input.
	/// </summary>
	private IEnumerator Displaykeyboard(UITextField field)
	{
		if (osk != null)
		{
			osk.ShowKeyboard(field);
		}
	    else
		{
			while (Input.anyKey)
			{
				yield return new WaitForSeconds(.5f);
			}
			field.customKeyboard = false;
			field.hideInput = false;
			UIManager.instance.FocusObject = field;
		}
	}

	
	public void promptFinishedWithText( string text )
	{
		// Both events are removed here, so each prompt delivers at most one result.
		EtceteraAndroidManager.promptFinishedWithTextEvent -= promptFinishedWithText;
		EtceteraAndroidManager.promptCancelledEvent -= promptCancelled;
		
		focusField.Text = text;
		MyCommitDelegate( focusField );
		focusField = null;
	}
	
	public void promptCancelled()
	{
		
		EtceteraAndroidManager.promptFinishedWithTextEvent -= promptFinishedWithText;
		EtceteraAndroidManager.promptCancelledEvent -= promptCancelled;
		focusField = null;
	}

	private void MyCommitDelegate(IKeyFocusable field)
	{
		if (ignoringClicks)
		{
			return;
		}
		
		// Only the field of the active tab sends. Committing the hidden tab's field does nothing,
		// and whitespace-only text is ignored.
		if ((globalChat && field == formMessage) || (!globalChat && field == formClanMessage))
		{
			if (InputManager.isTV)
			{
				((UITextField)field).customKeyboard = true;
			}
			
			string question = field.Content.Trim();
			
			if (question.Length > 0)
			{
				Send();
			}
		}
	}

	public void LoadingChat()
	{
		StartCoroutine(getStartID());
	}

	public void ConnectTo(string ip)
	{
		if (ignoringClicks)
		{
			return;
		}
		
		SmartFoxManager.Instance.ConnectionIP = ip;
		menu.doMultiplayer();
	}

	/// <summary>
	/// A userId of "0" skips everything. Otherwise the labels are filled at once from cached
	/// values, and loadServerList then refreshes them from the server.
	/// </summary>
	public void LoadServers()
	{
		if (SmartFoxManager.Instance.userId != "0")
		{
		    lbName.Text = SmartFoxManager.Instance.gamePlayer;
		    lbRankName.Text = SmartFoxManager.Instance.rankName + " (" + SmartFoxManager.Instance.rankId + ")";
		    // The "#,0" format shows a zero count as "0". 12345 shows as "12,345" in a culture
		    // that groups with commas.
		    lbSavings.Text = "$" + SmartFoxManager.Instance.savings.ToString("#,0");
		    lbKills2.Text = SmartFoxManager.Instance.kills.ToString("#,0");
		    lbHangars2.Text = SmartFoxManager.Instance.hangars.ToString("#,0");
		    lbDeaths2.Text = SmartFoxManager.Instance.deaths.ToString("#,0");
		    lbWon2.Text = SmartFoxManager.Instance.wins.ToString("#,0");
			if (SmartFoxManager.Instance.myClanId != -1)
			{
				lbSquadronName.Text = SmartFoxManager.Instance.myClanName;
			}

		    StartCoroutine(loadServerList());
		}
	}
	
	/// <summary>
	/// Reads a newline-separated reply by position, in this order: ranking, squadron ranking, name,
	/// rank name, rank id, kills, hangars, deaths, one skipped line, wins, clan id, savings, clan
	/// name and clan rank id. A non-numeric field throws in int.Parse and ends the coroutine with
	/// only some labels updated.
	/// </summary>
	private IEnumerator loadServerList()
	{
		WWWForm form = new WWWForm();
		SmartFoxManager.addLoginInfo(form);
		
		using (WWW serverWWW = new WWW(SmartFoxManager.parentUrl + "/server/pilotInfo.php", form))
		{
			yield return serverWWW;
		
			if (string.IsNullOrEmpty(serverWWW.error))
			{
				string content = serverWWW.text;

				if (!string.IsNullOrEmpty(content))
				{
					string[] list = content.Split('\n');

					int i = 0;
    				lbRanking2.Text = list[i++];
    				string squadronranking = list[i++];
    				// A squadron ranking of "0" is shown as "-".
    				if (squadronranking != "0")
    				{
    					lbSquadronRanking2.Text = squadronranking;
    				}
    				else
    				{
    					lbSquadronRanking2.Text = "-";
    				}

					SmartFoxManager.Instance.gamePlayer = list[i++];
    				lbName.Text = SmartFoxManager.Instance.gamePlayer;

					SmartFoxManager.Instance.rankName = list[i++];
					SmartFoxManager.Instance.rankId = int.Parse(list[i++]);
	    		    lbRankName.Text = SmartFoxManager.Instance.rankName + " (" + SmartFoxManager.Instance.rankId + ")";

					SmartFoxManager.Instance.kills = int.Parse(list[i++]);
	    		    lbKills2.Text = SmartFoxManager.Instance.kills.ToString("#,0");
					SmartFoxManager.Instance.hangars = int.Parse(list[i++]);
	    		    lbHangars2.Text = SmartFoxManager.Instance.hangars.ToString("#,0");
					SmartFoxManager.Instance.deaths = int.Parse(list[i++]);
	    		    lbDeaths2.Text = SmartFoxManager.Instance.deaths.ToString("#,0");
					i++;
					SmartFoxManager.Instance.wins = int.Parse(list[i++]);
	    		    lbWon2.Text = SmartFoxManager.Instance.wins.ToString("#,0");
					SmartFoxManager.Instance.myClanId = int.Parse(list[i++]);
					SmartFoxManager.Instance.savings = int.Parse(list[i++]);
					lbSavings.Text = "$" + SmartFoxManager.Instance.savings.ToString("#,0");

					// always load the name in case we get kicked out
					string myClanName = list[i++];
					if (SmartFoxManager.Instance.myClanId != -1)
					{
						SmartFoxManager.Instance.myClanName = myClanName;
						lbSquadronName.Text = SmartFoxManager.Instance.myClanName;
					}
					SmartFoxManager.Instance.myClanRankId = int.Parse(list[i++]);

					i++;
				}
			}
			else
			{
				Debug.LogError("Error getting server list:" + serverWWW.error);
			}
		}
	}

	/// <summary>
	/// Scales by 1024/480; for example, 240 becomes 512.
	/// </summary>
	private float CalcWidth(float width)
	{
		return width * 1024 / 480;
	}

	/// <summary>
	/// Scales by 768/320; for example, 160 becomes 384.
	/// </summary>
	private float CalcHeight(float height)
	{
		return height * 768 / 320;
	}

	public void Back()
	{
		GameManager.Instance().PlayClick();
		panel.BringIn("Menu");
	}

	public void BuyPoints()
	{
		GameManager.Instance().PlayClick();
		panel.BringIn("PurchasePoints");
	}

	/// <summary>
	/// Swaps the navigation set to the edit buttons before showing the panel, and seeds the field
	/// with the shown name.
	/// </summary>
	public void EditName()
	{
		RemoveButtons(pilotButtons);
		AddButtonsAt(insertionButton, editButtons);
		editPanel.SetActive(true);
		pilotName.Text = lbName.Text;
		lbEmail.Text = SmartFoxManager.Instance.email;
		pilotPanel.SetActive(false);
	}

	/// <summary>
	/// The server replies with "ok" and the stored name, or with an error line. The label is always
	/// refreshed from gamePlayer, so after a failure it goes back to the previous name.
	/// </summary>
	private IEnumerator saveNameWWW(string newname)
	{
		Debug.Log("trying to change name to:" + newname);

		WWWForm form = new WWWForm();
		form.AddField("version", "1");
		SmartFoxManager.addLoginInfo(form);
		form.AddField("newname", newname);
		
		using (WWW serverWWW = new WWW (SmartFoxManager.parentUrl + "/server/changename.php", form)) 
		{		
			yield return serverWWW;
			
			if (string.IsNullOrEmpty(serverWWW.error)) 
			{
				string content = serverWWW.text.Trim();

				if (!string.IsNullOrEmpty(content))
				{
					string[] list = content.Split('\n');
					if (list[0] == "ok")
					{
						SmartFoxManager.Instance.gamePlayer = list[1];
					}
					else
					{
						Debug.LogError("error was:" + list[1]);
					}
				}
			}
			else
			{
				Debug.LogError("Error changing name:" + serverWWW.error);
			}
			lbName.Text = SmartFoxManager.Instance.gamePlayer;
		}
	}

	public void SaveName()
	{
		RemoveButtons(editButtons);
		AddButtonsAt(insertionButton, pilotButtons);
		editPanel.SetActive(false);
		// A blank name is not sent, but a non-blank name is sent untrimmed.
		if (!string.IsNullOrEmpty(pilotName.Text.Trim()))
		{
			StartCoroutine(saveNameWWW(pilotName.Text));
		}
		pilotPanel.SetActive(true);

		showShareBt();
	}

	public void Play()
	{
		GameManager.Instance().PlayClick();
		panel.BringIn("ServersScreen");
	}

	public void PilotsPressed()
	{
		GameManager.Instance().PlayClick();
		panel.BringIn("ProfileSearch");
	}

	public void SquadronBt()
	{
		GameManager.Instance().PlayClick();
		panel.BringIn("SquadronEntry");
	}

	public void shareVideo()
	{
		menu.shareVideo();
	}
	
	public void OnGUI()
    { 
	    if (InputManager.IsOnGUIBackPressed())
	    {
			Back();
		}

		if (InputManager.canHaveHardwareJoystick)
		{
			// Next steps the index down and prev steps it up. Each keeps stepping until it reaches
			// an active button, and tabIndex wraps at the ends.
			if (InputManager.nextPressed())
			{
				tabIndex--;
				while (!myButtons[tabIndex].gameObject.activeSelf)
				{
					tabIndex--;
				}
				SelectButton();
			}
			else if (InputManager.prevPressed())
			{
				tabIndex++;
				while (!myButtons[tabIndex].gameObject.activeSelf)
				{
					tabIndex++;
				}
				SelectButton();
			}
			else if (InputManager.selectOnGUIPressed() && !formMessage.HasFocus() && !formClanMessage.HasFocus())
			{
				POINTER_INFO ptr = new POINTER_INFO();
				ptr.isTap = true;
				ptr.evt = POINTER_INFO.INPUT_EVENT.TAP;
				myButtons[tabIndex].OnInput(ref ptr);
			}
		}
    }

	static float nextFire = 0.0f;
	// start the chat session and let the player see the chat
	private IEnumerator getStartID()
	{
		WWWForm form = new WWWForm();
		SmartFoxManager.addLoginInfo(form);
		form.AddField("lang", LanguageScript.Instance.defaultLanguage);
		
		using (WWW w = new WWW (getStartChatURL, form)) 
		{		
			yield return w;
			
			if (string.IsNullOrEmpty(w.error)) 
			{
				string[] values = w.text.Split(new string[] {"\n"}, System.StringSplitOptions.None);
			
				if (values[0] != "0")
				{	
					
					// A changed user id means the cached profile is stale, so it is reloaded.
					if (SmartFoxManager.Instance.userId != values[0])
					{
						SmartFoxManager.Instance.userId = values[0];
						LoadServers();
					}
					upTo = values[1];
					clanChatUpTo = values[2];
					string banned = values[3];
					string chatenabled = values[4];
					string rankid = values[7];
					SmartFoxManager.Instance.rankId = int.Parse(rankid);
					string clanid = values[8];
					SmartFoxManager.Instance.myClanId = int.Parse(clanid);
					string savings = values[9];
					SmartFoxManager.Instance.savings = int.Parse(savings);
					string clanname = values[10];
					SmartFoxManager.Instance.myClanName = clanname;
					waitSeconds = int.Parse(values[11]);

					// Polling starts only when chat is enabled and the player is not banned.
					// Otherwise the whole start call is retried every 30 seconds.
					if (chatenabled == "1" && banned == "0")
					{
						if (!string.IsNullOrEmpty(clanname))
						{
							IUIListObject item = clanScrollList.CreateItem(chatItem, 0, true);
							item.Data = "0";
							UIButton[] bts = item.gameObject.GetComponentsInChildren<UIButton>(true);
							// The row prefab has at least two buttons; the welcome text goes on
							// the one named BgBt.
							UIButton bt = bts[0].name == "BgBt" ? bts[0] : bts[1];
							bt.Text = LanguageScript.Instance.getLanguage("LbWelcomeTo") + " " + clanname;
						}

						StartCoroutine(getMessages(true));
					}
					else
				   	{
						yield return new WaitForSeconds (30.0f);
						StartCoroutine(getStartID());
					}
				}
			}
			else
			{
				Debug.LogError("there was a problem getting the start ID:" + w.error);
				yield return new WaitForSeconds (3.0f);
				StartCoroutine(getStartID());
			}
		}
	}

	public void GoToForum() 
	{
		InputManager.OpenURL(SmartFoxManager.forumUrl);
	}

	/// <summary>
	/// True only for the player's own squadron at clan rank above 3. For example, with myClanId 12
	/// and rank 4, the id "12" gives true and "7" gives false.
	/// </summary>
	private bool canEditSquadron(string clanid)
	{
		return (clanid == ("" + SmartFoxManager.Instance.myClanId)) && (SmartFoxManager.Instance.myClanRankId > 3);
	}
    
	/// <summary>
	/// Each record is seven lines: message id, clan id, user id, user name, text, seconds ago and
	/// type. A clan id of "-1" marks a world message; any other value marks a squadron message. The
	/// cursors are updated as records are read, so the next request only asks for newer messages.
	/// </summary>
	private IEnumerator getMessages(bool repeat)
	{
		if (upTo == null || clanChatUpTo == null)
		{
			yield break;
		}

		while (gettingMessage)
		{
			yield return new WaitForSeconds(.5f);
		}

		gettingMessage = true;
		
		WWWForm form = new WWWForm ();
		form.AddField ("version", "3");
		form.AddField ("upTo", upTo);
		form.AddField ("statusUpTo", statusUpTo);
		form.AddField ("clanid", SmartFoxManager.Instance.myClanId);
		form.AddField ("clanUpTo", clanChatUpTo);
		form.AddField ("clanStatusUpTo", clanStatusUpTo);
		form.AddField("lang", LanguageScript.Instance.defaultLanguage);
		
		using (WWW w = new WWW (getURL, form)) 
		{		
			yield return w;
			
			if (string.IsNullOrEmpty(w.error)) 
			{
				string[] values = w.text.Split(new string[] {"\n"}, System.StringSplitOptions.None);

	            int i = 0;
	            string globprev = string.Empty;
	            string squadprev = string.Empty;
			    // The loop keeps going while at least six lines remain. This allows a final record
			    // with or without a trailing empty line.
			    while (i <= values.Length - 6)
	            {
	                if (values[i+1] != "-1")
	                {
						// Easing is used only once the list already holds more than one row.
						bool smooth = clanScrollList.Count > 1;

	                    string msgid = values[i++].Trim();
	                    string clanid = values[i++];
	                    string userid = values[i++];
	                    // At this point values[i] is the user name and values[i+1] is the text, so
	                    // the transcript line reads "name>text".
	                    clanChatLines.Add(values[i] + ">" + values[i + 1]);
	                    string username = values[i++];
	                    string msg = values[i++];
	                    int secondsAgo = int.Parse(values[i++]);
	                    int msgtype = int.Parse(values[i++]);

	                    // APP messages advance their own cursor, so status lines and normal chat
	                    // are paged apart from each other.
	                    if (msgtype == (int)SmartFoxManager.msgtypes.APP)
	                    {
	                        clanStatusUpTo = msgid;
	                    }
	                    else
	                    {
	                        clanChatUpTo = msgid;
	                    }

	                    // APP messages are shown only to members who can edit the squadron.
	                    if (msgtype != (int)SmartFoxManager.msgtypes.APP || canEditSquadron(clanid))
	                    {
	                        // A USER message that repeats the one before it in the same reply is
	                        // dropped. Other types always pass this check, but they still reset
	                        // the comparison text.
	                        if (msg != squadprev || msgtype != (int)SmartFoxManager.msgtypes.USER)
	                        {
	                            squadprev = msg;
	                            if (msgtype != (int)SmartFoxManager.msgtypes.USER || SmartFoxManager.Instance.EnabledWorldChat)
	                            {
	                                IUIListObject item = clanScrollList.CreateItem(chatItem, 0, smooth);
	 								ChatItem chat = item.gameObject.GetComponent<ChatItem>();

				                    chat.SetItem(username, userid, msg, msgtype, secondsAgo, clanid);
				                    if (msgtype == (int)SmartFoxManager.msgtypes.USER)
				                    {
				                    	chat.msg.AddValueChangedDelegate(activateBt);
									}
									item.Data = chat;

	                            }
	                        }
	                    }

	                    // Marks the squadron tab in changedColor when squadron traffic arrives
	                    // while the world tab is open.
	                    if (SmartFoxManager.Instance.EnabledWorldChat && globalChat)
			            {
							btSquadronChat.Color = changedColor;
							btSquadronChat.spriteText.Color = changedColor;
			            }
	                }
	                else
	                {
						bool smooth = scrollList.Count > 1;

	                    upTo = values[i++];
	                    i++;
	                    string userid = values[i++];
	                    chatLines.Add(values[i] + ">" + values[i + 1]);
	                    string username = values[i++];
	                    string msg = values[i++];
	                    int secondsAgo = int.Parse(values[i++]);
	                    int msgtype = int.Parse(values[i++]);

	                    // Any non-USER world message also moves the status cursor to its id.
	                    if (msgtype != (int)SmartFoxManager.msgtypes.USER)
	                    {
	                        statusUpTo = upTo;
	                    }

	                    // Unlike the squadron branch, the repeat check here drops a repeat of any
	                    // message type.
	                    if (msg != globprev)
	                    {
	                        globprev = msg;
	                        if (msgtype != (int)SmartFoxManager.msgtypes.USER || SmartFoxManager.Instance.EnabledWorldChat)
	                        {
								IUIListObject item = scrollList.CreateItem(chatItem, 0, smooth);
								ChatItem chat = item.gameObject.GetComponent<ChatItem>();

								chat.SetItem(username, userid, msg, msgtype, secondsAgo);
								if (msgtype == (int)SmartFoxManager.msgtypes.USER)
								{
									chat.msg.AddValueChangedDelegate(activateBt);
								}
								item.Data = chat;
	                        }
	                    }

			            if (SmartFoxManager.Instance.EnabledWorldChat && !globalChat)
			            {
							btChat.Color = changedColor;
							btChat.spriteText.Color = changedColor;
			            }
	                }
	            }
			}
			else
			{
				Debug.LogError("error getting messages:" + w.error);
			}
        }

		scrollList.RepositionItems();
		clanScrollList.RepositionItems();

		gettingMessage = false;
		// gettingMessage is cleared before the pause, so a one-off fetch started by sendMessage
		// can run during the five-second wait.
		yield return new WaitForSeconds (5.0f);
        
		if (repeat) 
		{
			StartCoroutine(getMessages(true));
		}
	}

	/// <summary>
	/// Runs two seconds after a report. It hides the selected row's info and report buttons, drops
	/// both references and accepts clicks again.
	/// </summary>
	public void reactivateReport()
	{
		sendingReport = false;
		
		if (tempBt != null)
		{
			tempBt.gameObject.SetActive(false);
			tempBt = null;
		}
		
		if (reportbt != null)
		{
			reportbt.gameObject.SetActive(false);
			reportbt = null;
		}
		
		ignoringClicks = false;
	}

	/// <summary>
	/// obj.Data holds the row's info button, and that button's Data holds the ChatItem. A second
	/// click on the selected row opens that pilot's profile. A click on another row hides the old
	/// row's buttons and shows the new row's.
	/// </summary>
	public void activateBt(IUIObject obj)
	{
		if (ignoringClicks)
		{
			return;
		}
		
		if ((object)tempBt == obj.Data)
		{
			panel.BringIn("ProfileSearch");
			profileSearch.LoadPilotInfo(((ChatItem)tempBt.Data).userid);
		}
		else
		{
			if (tempBt != null)
			{
				tempBt.gameObject.SetActive(false);
				reportbt.gameObject.SetActive(false);
			}

			tempBt = (UIButton) obj.Data;
			tempBt.gameObject.SetActive(true);
			tempBt.Text = LanguageScript.Instance.getLanguage("LbInfo");

			reportbt = ((ChatItem)tempBt.Data).rejectBt;
            reportbt.gameObject.SetActive(true);
            // A row gets its handlers the first time it is selected only.
            bool firstSelection = reportbt.Data == null;
            reportbt.Data = tempBt.Data;
            reportbt.Text = LanguageScript.Instance.getLanguage("Report");
            if (firstSelection)
            {
                reportbt.AddValueChangedDelegate(reportThisGuy);
                tempBt.AddValueChangedDelegate(displayInfo);
            }
		}
	}

	/// <summary>
	/// The profile comes from the selected row in tempBt, not from obj; obj.Data only has to be
	/// non-null.
	/// </summary>
	public void displayInfo(IUIObject obj)
	{
		if (ignoringClicks)
		{
			return;
		}
		
		if (obj.Data != null)
		{
			panel.BringIn("ProfileSearch");
			profileSearch.LoadPilotInfo(((ChatItem)tempBt.Data).userid);
		}
	}

	/// <summary>
	/// ignoringClicks is set before the report goes out, so further taps are ignored until
	/// reactivateReport clears it.
	/// </summary>
	public void reportThisGuy(IUIObject obj)
	{
		if (obj.Data != null && !ignoringClicks)
		{
			ignoringClicks = true;
			report = ((ChatItem)tempBt.Data).userid;
			reportInfo = string.Empty;

			// On Oculus the reason says where the report came from.
			if (InputManager.isOculus)
			{
				reportInfo = "from oculus";
			}
			Invoke("reactivateReport", 2.0f);
			StartCoroutine(SendReport(report, reportInfo));
		}
	}

	public void Send()
	{
		StartCoroutine(sendMessage());
	}

	/// <summary>
	/// Attaches the transcript of the tab that is open, one "name&gt;text" line per message
	/// received since the screen was enabled. A successful send has no further effect.
	/// </summary>
	private IEnumerator SendReport(string reportedUser, string reason)
	{
		SmartFoxManager.Log("Sending report for:" + reportedUser);
		
		WWWForm form = new WWWForm ();
		SmartFoxManager.addLoginInfo(form);
		form.AddField("lang", LanguageScript.Instance.defaultLanguage);
		form.AddField("reportedUser", reportedUser);
		form.AddField("whoReported", SmartFoxManager.Instance.userId);
		form.AddField("reason", reason);
		StringBuilder sb = new StringBuilder();
		if (globalChat)
		{
			foreach (string s in chatLines)
			{
				sb.AppendLine(s);
			}
		}
		else
		{
			foreach (string s in clanChatLines)
			{
				sb.AppendLine(s);
			}
		}
		form.AddField("chat", sb.ToString());
		
		using (WWW w = new WWW (sendReportURL, form)) 
		{		
			yield return w;
			
			if (string.IsNullOrEmpty(w.error)) 
			{
			} 
			else 
			{
				Debug.LogError ("error sending report:" + w.error);
			}
		}
    }

	/// <summary>
	/// Handles four cases. With no user id, or with world chat disabled, a notice is posted into
	/// the active list. Placeholder text just clears the field. Otherwise the text is posted with
	/// clanid -1 for world chat or the player's clan id, and then a single fetch runs.
	/// </summary>
	private IEnumerator sendMessage () 
	{
        if (SmartFoxManager.Instance.userId != "0")
        {
            if(!SmartFoxManager.Instance.EnabledWorldChat)
            {
                if (globalChat)
                {
					IUIListObject item = scrollList.CreateItem(chatItem, 0, true);
					item.Data = "0";
					ChatItem chat = item.gameObject.GetComponent<ChatItem>();
					chat.msg.Text = LanguageScript.Instance.getLanguage("WorldChatDisabled");
					formMessage.Text = string.Empty;
                }
                else
				{
					IUIListObject item = clanScrollList.CreateItem(chatItem, 0, true);
					item.Data = "0";
					ChatItem chat = item.gameObject.GetComponent<ChatItem>();
					chat.msg.Text = LanguageScript.Instance.getLanguage("WorldChatDisabled");
					formClanMessage.Text = string.Empty;
                }
            }

		    else
		    {
				string message = (globalChat ? formMessage.Text : formClanMessage.Text);
				if (message != LanguageScript.Instance.getLanguage("PushToChat"))
				{
					WWWForm form = new WWWForm ();
					SmartFoxManager.addLoginInfo(form);
					form.AddField("lang", LanguageScript.Instance.defaultLanguage);
					form.AddField ("nickname", SmartFoxManager.Instance.userId);
					form.AddField("message", message);
					
					if (globalChat)
					{
						form.AddField("clanid", -1);
						// The field is cleared before the request, so the text is lost if the send
						// fails.
						formMessage.Text = string.Empty;
					}
					else
					{
						form.AddField("clanid", SmartFoxManager.Instance.myClanId);
						formClanMessage.Text = string.Empty;
					}
					
					using (WWW w = new WWW (sendURL, form)) 
					{		
						yield return w;
						
						if (string.IsNullOrEmpty(w.error)) 
						{
							// getMessages(false) fetches once, without starting a second polling
							// loop.
							StartCoroutine(getMessages(false));
						} 
						else 
						{
							Debug.LogError ("error sending message:" + w.error);
						}
					}
				}
				else
				{
					if (globalChat)
					{
						formMessage.Text = string.Empty;
					}
					else
					{
						formClanMessage.Text = string.Empty;
					}
				}
		    }
		} 
		else
		{
			if (globalChat)
			{
				IUIListObject item = scrollList.CreateItem(chatItem, 0, true);
				item.Data = "0";
				ChatItem chat = item.gameObject.GetComponent<ChatItem>();
				chat.msg.Text = LanguageScript.Instance.getLanguage("SelectZoneRight");
				formMessage.Text = string.Empty;
			}
			else
			{
				IUIListObject item = clanScrollList.CreateItem(chatItem, 0, true);
				item.Data = "0";
				ChatItem chat = item.gameObject.GetComponent<ChatItem>();
				chat.msg.Text = LanguageScript.Instance.getLanguage("SelectZoneRight");
				formClanMessage.Text = string.Empty;
			}
		}
    }
}
