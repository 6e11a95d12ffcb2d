/*
 * Drives a pilot search screen. The query text is posted to the server, the newline-separated
 * reply becomes rows in a scroll list, and picking a row fills a detail panel, then fetches the
 * pilot's full record for his squadron rank. From that panel a viewer with a high enough squadron
 * rank can kick the pilot or change his rank; each action is confirmed through a sub-panel and
 * posted to the squadron endpoint. All server calls run as coroutines that share the
 * gettingMessage flag, so at most one request is in flight. myButtons holds the keypad navigation
 * order, and tabIndex indexes into it with wraparound.
 */
using UnityEngine;
using System.Collections;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System;
using System.Security.Cryptography;

public class ProfileSearch : MonoBehaviour {
	public UIButton forumBt;
	public GameObject alertPrefab;
	/// <summary>
	/// Shared by every instance through the static field, and created on first use by the alert
	/// property.
	/// </summary>
	public static AlertScript alertScript = null;
	
	/// <summary>
	/// Raw navigation position, read and written only through tabIndex, which wraps it into the
	/// range of myButtons.
	/// </summary>
	int tabIndexValue;
	
	/// <summary>
	/// Wraps on both set and get because myButtons can grow or shrink as the edit button is added
	/// or removed; myButtons must hold at least one entry, or mod divides by zero.
	/// </summary>
	int tabIndex {
		get {
			return mod(tabIndexValue, myButtons.Count);
		}
		
		set {
			tabIndexValue = mod(value, myButtons.Count);
		}
	}
	
	// because % doesn't do modulo, it's remainder.
	int mod(int x, int m) {
	    // Example: mod(-1, 5) computes -1 % 5 = -1, then -1 + 5 = 4, so stepping back from the
	    // first button lands on the last.
	    int r = x%m;
	    return r<0 ? r+m : r;
	}
	
	public AlertScript alert {
		get {
			// Built once, parented under this screen at its origin with unit scale, and left
			// inactive here.
			if (alertScript == null) {
				GameObject g = (GameObject) Instantiate(alertPrefab);
				g.transform.parent = transform;
				g.transform.localPosition = new Vector3(0, 0, 0);
				g.transform.localScale = Vector3.one;
				alertScript = g.GetComponent<AlertScript>();
				g.SetActive(false);
			}
		
			return alertScript;
		}
	}
	
	public GameObject header;
	
	/// <summary>
	/// The endpoint paths are joined to parentUrl once, when the class is first used.
	/// </summary>
	private static string joinSquadronURL = SmartFoxManager.parentUrl + "/server/joinsquadron.php";
	private static string getURLfriendslist = SmartFoxManager.parentUrl+"/server/friendslist.php";
	private static string getURLProfileList = SmartFoxManager.parentUrl + "/server/pilotlist.php";
	private static string pilotInfoUrl=SmartFoxManager.parentUrl+"/server/pilotInfo.php";
		
	
	public AutoSpriteControlBase insertionButton;
	public AutoSpriteControlBase[] buttons;
	/// <summary>
	/// Keypad and TV navigation order; rebuilt from buttons on every enable, then changed by
	/// activateEditButton.
	/// </summary>
	public List<AutoSpriteControlBase> myButtons;
	
	/// <summary>
	/// activateEditPanel indexes this array by squadron rank value, so its order has to match the
	/// RANKNAME numbering.
	/// </summary>
	public AutoSpriteControlBase[] rankButtons;
	
	public UIStateToggleBtn cbAcceptReject;
	public UIStateToggleBtn cbExpelMember;
	public UIStateToggleBtn cbModifySquadron;
	public GameObject editPanel;
	public GameObject profileInfoTab;
	public GameObject kickPanel;
	public GameObject switchOwnerPanel;
	public GameObject buttonsPanel;
	
	public SpriteText lbRankSquadron;
	
	public SpriteText lbName;
	public SpriteText lbName2;
	public SpriteText lbRankName;
	public SpriteText lbRankName2;
	public SpriteText lbSquadronName;
	public SpriteText lbLastSeen;

	public SpriteText lbRanking2;
	public SpriteText lbSquadronRanking2;
	public SpriteText lbKills2;
	public SpriteText lbHangars2;
	public SpriteText lbDeaths2;
	public SpriteText lbWon2;
	
	public UIButton editButton;
	public UIButton kickButton;
	
	public MainMenu menu;
	public UIPanelManager  panel;
	
	public UIScrollList clanScrollList;
	public GameObject profileItem;
	
	public GUISkin myskin;
	private Font cinemaFont;
	
	public UITextField formMessage;
			
	/// <summary>
	/// The pilot shown in the detail panel, with his squadron and squadron rank kept in the next
	/// fields; Kick, Edit, AddFriend and the rank save all act on these, and null means no pilot is
	/// selected.
	/// </summary>
	string selectedUserId=null;
	string report;
	
	/// <summary>
	/// When true, the input handlers and Send return without acting.
	/// </summary>
	bool ignoringClicks=false;
	bool sendingReport=false;
	/// <summary>
	/// Set while a server request runs; each request coroutine waits in half-second steps until it
	/// clears, while Send gives up instead of waiting.
	/// </summary>
	bool gettingMessage=false;
	
	/// <summary>
	/// The rank picked in the edit panel and the value SaveRank sends; it is reset to
	/// selectedRankId whenever the panel opens or closes.
	/// </summary>
	int selectedRank=(int)SmartFoxManager.RANKNAME.Aspirant;
	int selectedClanId=-1;
	int selectedRankId=(int)SmartFoxManager.RANKNAME.Aspirant;

	string reportInfo=string.Empty;

	void OnEnable() {
		// The detail header stays hidden until a pilot's data arrives.
		header.SetActive(false);
		
		if (alertScript != null) {
			alertScript.gameObject.SetActive(false);
		}
		
		selectedUserId=null;
		selectedClanId=-1;
		selectedRankId=1;
		
		gettingMessage=false;
		
		ignoringClicks=false;
		
		
		
		// Copied fresh from buttons so that an edit button inserted during an earlier visit does
		// not linger in the order.
		myButtons = new List<AutoSpriteControlBase>(buttons);
		
		formMessage.Text = string.Empty;
		formMessage.SetCommitDelegate(MyCommitDelegate);
		formMessage.AddFocusDelegate(MyFocusDelegate);
		
		lbName.Text=string.Empty;
		lbName2.Text=string.Empty;
		lbLastSeen.Text=string.Empty;
		lbRankName.Text=string.Empty;
		lbRankName2.Text=string.Empty;
		lbSquadronName.Text=string.Empty;
		
		lbRanking2.Text="-";
		lbSquadronRanking2.Text="-";
		lbKills2.Text="-";
		lbHangars2.Text="-";
		lbDeaths2.Text="-";
		lbWon2.Text="-";
		// Hides the edit button and drops it from myButtons until a pilot this viewer may edit is
		// selected.
		activateEditButton(false);
        editPanel.SetActiveRecursively(false);
		if (!SmartFoxManager.allowForum) {
			forumBt.gameObject.SetActive(false);
		}
		
		// Runs a search with the just-cleared text field, so the list fills on entry.
		Send();
		
		formMessage.AddCommitDelegate(commitDelegateGlobalChat);
		
		// Set after myButtons is rebuilt, because tabIndex wraps against its count.
		tabIndex=0;
		SelectButton();
	}
		
	public void commitDelegateGlobalChat(IKeyFocusable control) {
		Debug.LogError("commit delegate global chat");
		// After a commit in the search field, focus steps one place back and the highlight is
		// redrawn a second later; Invoke finds SelectButton by name, so renaming the method means
		// changing this string too.
		if (control==formMessage) {
			tabIndex--;
			Invoke("SelectButton", 1);
		}
	}
	
	public void SelectButton() {
		// Only UIButton entries get the OVER highlight, but the UI manager's focus moves to the
		// current entry whatever its type.
		foreach (AutoSpriteControlBase a in myButtons) {
			if (a is UIButton) {
				((UIButton) a).SetControlState(myButtons[tabIndex] == a ? UIButton.CONTROL_STATE.OVER : UIButton.CONTROL_STATE.NORMAL);
			}
			
			if (myButtons[tabIndex] == a) {	
				// Assign the selectedUI object in the UI Manager.
				UIManager.instance.FocusObject = myButtons[tabIndex] as IUIObject;
			}
		}
	}

	bool canKick(string userid, int clanid, int rankid) {
		// Kicking needs a different pilot in the viewer's own squadron, a viewer rank above
		// GroupCaptain, and a viewer rank strictly above the target's, so two pilots of equal rank
		// cannot kick each other.
		if (userid==SmartFoxManager.Instance.userId) return false;

		if (SmartFoxManager.Instance.myClanId==-1) return false;

		if (clanid==SmartFoxManager.Instance.myClanId  && SmartFoxManager.Instance.myClanRankId>(int)SmartFoxManager.RANKNAME.GroupCaptain 
		    &&  SmartFoxManager.Instance.myClanRankId>rankid) return true;

		return false;
	}

	bool canEdit(string userid, int clanid) {
		// Same rule as canKick but without comparing the target's rank, so the edit panel can open
		// for a pilot canKick still refuses; the kick button is then hidden.
		if (userid==SmartFoxManager.Instance.userId) return false;
		if (SmartFoxManager.Instance.myClanId==-1) return false;
		if (clanid==SmartFoxManager.Instance.myClanId &&
            SmartFoxManager.Instance.myClanRankId > (int)SmartFoxManager.RANKNAME.GroupCaptain) return true;
		return false;
	}
	
	
	
	public void OnDisable() {
		selectedUserId=null;
		selectedClanId=-1;
		selectedRankId=1;
		
		// Removes every delegate OnEnable added, so the next enable does not register them twice.
		formMessage.RemoveCommitDelegate(commitDelegateGlobalChat);
		clanScrollList.ClearList(true);
		formMessage.RemoveCommitDelegate(MyCommitDelegate);
		formMessage.RemoveFocusDelegate(MyFocusDelegate);
	}
	
	void MyFocusDelegate(UITextField field) {
		if (ignoringClicks) {
			return;
		}
		// On TV input the navigation index is walked backwards until it points at the field that
		// took focus, so keypad moves continue from there.
		if (InputManager.isTV) {
			while (myButtons[tabIndex] != field) {
				// A different text field just before the current entry is stepped over by moving
				// two places; otherwise the index moves one place.
				if (!((myButtons[mod(tabIndex-1, myButtons.Count)]) is UITextField) || myButtons[mod(tabIndex-1, myButtons.Count)] == field) {
					tabIndex--;		
				} else {
					tabIndex-=2;
				}
			}
		}
	}
	
	void MyCommitDelegate(IKeyFocusable field) {
		if (ignoringClicks) {
			return;
		}
		
		// Only the search field starts a search, and only when its trimmed text is non-empty; an
		// empty commit leaves the list as it is.
		if (field == formMessage) {
			string m = field.Content.Trim();
			if (m.Length>0) {
				Send();
			}
		}
	}
	
	public void GoToForum()
	{
		GameManager.Instance().PlayClick();
		InputManager.OpenURL(SmartFoxManager.forumUrl);
	}

	public void Kick() {
		GameManager.Instance().PlayClick();
		if (selectedUserId==null) return;

		// Opens the confirmation sub-panel in place of the main buttons; the request itself starts
		// from ConfirmedKick.
		kickPanel.SetActiveRecursively(true);
		buttonsPanel.SetActive(false);
	}

	public void CancelKick() {
		GameManager.Instance().PlayClick();
		kickPanel.SetActive(false);
		buttonsPanel.SetActive(true);
	}

	public void ConfirmedKick() {
		GameManager.Instance().PlayClick();
		if (selectedUserId==null) return;
		Debug.Log("kicking from squadron pilot id:["+selectedUserId+"]");
		StartCoroutine(kickFromSquadron(selectedUserId));

	}
	
	public void Edit() {
		GameManager.Instance().PlayClick();
		Debug.LogError("edit pressed:"+selectedUserId);
		if (selectedUserId==null) return;
		Debug.LogError("activating:"+selectedUserId);
		activateEditPanel(true);
	}

	IEnumerator kickFromSquadron(string kickid) {
		while(gettingMessage) {
			yield return new WaitForSeconds(0.5f);
		}
		// Claimed right after the wait loop with no yield in between, so two coroutines cannot
		// both get past it.
		gettingMessage=true;
		
		// The form carries the viewer's id and squadron, the target in kickid, the action name,
		// and the viewer's login fields.
		WWWForm form = new WWWForm();
		form.AddField( "version", 1 );

		form.AddField("iduser",SmartFoxManager.Instance.userId);
		form.AddField("kickid",kickid);
		form.AddField("actiontype","kick");
		form.AddField("squadid",SmartFoxManager.Instance.myClanId);
		
		form.AddField( "email", SmartFoxManager.Instance.email );
		form.AddField( "passwd", SmartFoxManager.Instance.password );
		form.AddField("fbid",SmartFoxManager.Instance.fbId);
		
		using(WWW w = new WWW(joinSquadronURL, form))
		{
			yield return w;
		    if (string.IsNullOrEmpty (w.error))
		    {
				// On success only the squadron label is cleared; the rest of the detail panel
				// keeps the kicked pilot's data.
				lbSquadronName.Text=string.Empty;
		    } else {
		    	Debug.LogError("error:"+w.error);
			}		
			// Restored on both success and failure, so the screen does not stay on the
			// confirmation panel.
			kickPanel.SetActive(false);
			buttonsPanel.SetActive(true);
		}
		gettingMessage=false;
	}
	
	public void LoadPilotInfo(string userid)
	{
		if (ignoringClicks) {
			return;
		}
		
		GameManager.Instance().PlayClick();
		StartCoroutine(loadPilotInfo(userid));
	}
	
	public void AddFriend()
	{
		GameManager.Instance().PlayClick();
    
		// Nothing happens when no pilot is selected or when the selected pilot is the viewer.
		if (selectedUserId != null && selectedUserId != SmartFoxManager.Instance.userId + string.Empty)
		{					
            alert.ShowAlert(true, "Are you sure you want to request this pilot's friendship?");
            // Each showing of the alert takes only the handler added for it.
            alert.accepted += delegate
			{
				StartCoroutine(getFriendsList("add", 1));	
			};			
		}
	}
	
	IEnumerator getFriendsList(string operation, int accepted)
	{
		while(gettingMessage) {
			yield return new WaitForSeconds(0.5f);
		}
		gettingMessage=true;
			
			WWWForm form = new WWWForm();
			form.AddField( "version", 1 );
			form.AddField( "operation", operation );
			form.AddField( "accepted", accepted );
			
			// Only an add names the friend to request; other operations send just operation and
			// accepted.
			if (operation == "add")
			{
				form.AddField( "friendid", selectedUserId);
				form.AddField( "list", 0);
			}
					
			// Here the login fields come from addLoginInfo instead of being added one by one.
			SmartFoxManager.addLoginInfo(form);
			
          	using(WWW w = new WWW(getURLfriendslist, form))
          	{
			    yield return w;
			    if (!string.IsNullOrEmpty (w.error))
			    {					
			        Debug.LogError("error getting messages:"+w.error);
			    }
			    else
			    {
				// Empty lines are dropped before the status word is read, so a leading blank line
				// does not hide it; an unknown word shows no alert.
				string[] friends=w.text.Split(new string[] { "\n"}, StringSplitOptions.RemoveEmptyEntries);

				// The first non-empty response line is the status word.
				if (friends.Length==0) {
					// No line at all: nothing to tell.
				} else if (friends[0].Trim()=="full") {
					alert.ShowAlert(false, "Your friend list is full. We can't add more friends.");	
				} else if (friends[0].Trim()=="already") {
					alert.ShowAlert(false, "You've already sent a request to this pilot.");							
				} else if (friends[0].Trim()=="ok") {
					alert.ShowAlert(false, "The request has been sent.");
				}

			}
		
		}
		
		gettingMessage=false;
	}
	
	IEnumerator loadPilotInfo(string userid) {
		while(gettingMessage) {
			yield return new WaitForSeconds(0.5f);
		}
		gettingMessage=true;
		// Only the version and pilot id are posted; this request carries no login fields.
		WWWForm form = new WWWForm();
		form.AddField( "version", 1 );
		form.AddField( "iduser", userid );	

		using(WWW serverWWW = new WWW(pilotInfoUrl, form))
		{
			yield return serverWWW;
			if( string.IsNullOrEmpty( serverWWW.error ) )
			{
				string input = serverWWW.text;	
				
			    if(!string.IsNullOrEmpty(input))
			    {
					// The header appears only when the reply has a body; an error or an empty
					// reply leaves it as it was.
					header.SetActive(true);
					
					// Fields are read by position in this order: ranking, squadron ranking, days
					// since seen, name, rank name, rank id, kills, hangars, deaths, losses, wins,
					// squadron id, hangar ranking, squadron name, squadron rank id, and a date.
					// This split keeps empty lines, so each field holds its slot even when blank.
					string[] info = input.Split('\n');
					int i = 0;
					lbRanking2.Text=info[i++];
					string squadronranking=info[i++];
					if (squadronranking!="0") {
						lbSquadronRanking2.Text=squadronranking;
					} else {
						lbSquadronRanking2.Text="-";
					}
					int seenDaysAgo=int.Parse(info[i++]);
					lbName.Text=info[i++];
					lbName2.Text=lbName.Text;
					string rankName=info[i++];
					int rankId=int.Parse(info[i++]);
					// A rank name R with id 3 is shown as "R (3)".
					lbRankName.Text=rankName+" ("+rankId+")";
					lbRankName2.Text=lbRankName.Text;
										
					int kills=int.Parse(info[i++]);
					// "#,0" groups thousands, 12345 becomes "12,345", and zero prints as "0".
					lbKills2.Text=kills.ToString("#,0");
					
					int hangars=int.Parse(info[i++]);
					lbHangars2.Text=hangars.ToString("#,0");
					
					int deaths=int.Parse(info[i++]);
					lbDeaths2.Text=deaths.ToString("#,0");
					
					i++; //skipped losses
					
					int wins=int.Parse(info[i++]);
					lbWon2.Text=wins.ToString("#,0");
					
					int myClanId=int.Parse(info[i++]);
					i++; // avoid ranking hangars

					// The selection changes only after the fields up to the squadron id have been
					// parsed.
					selectedUserId=userid;
					selectedClanId=myClanId;				
					string myClanName=info[i++]; // squadron name
							
					// A squadron id of -1 means no squadron and leaves both squadron labels blank.
					if (myClanId!=-1) {
						lbSquadronName.Text=myClanName;
						lbLastSeen.Text=calculateLastSeen(myClanId, seenDaysAgo);
					} else {
						lbLastSeen.Text=string.Empty;
						lbSquadronName.Text=string.Empty;
					}
					// This is the squadron rank canKick later compares; it replaces the
					// placeholder set in pilotSelectedBt.
					selectedRankId=int.Parse(info[i++]); // squadron rank id;
					i++; // data sended date
					// Edit rights are recomputed for the fetched pilot, which also adds the edit
					// button to myButtons or removes it.
					activateEditButton(canEdit (userid, myClanId));
								
				}
				} else {
					Debug.LogError( "Error getting server list:" + serverWWW.error );
				}
			}
			
			gettingMessage=false;
	}
	
	float CalcWidth(float width)
	{
		// Scales a width from a 480-wide layout to a 1024-wide one: CalcWidth(480) gives 1024, and
		// each unit becomes about 2.13.
		return width * (1024.0f/480.0f);
	}
	
	float CalcHeight(float height)
	{
		// The factor is 768 / 320 = 2.4, so CalcHeight(100) gives 240.
		return height * (768.0f/320.0f);
	}
	
	
	public void Back()
	{
		GameManager.Instance().PlayClick();
		if (alert.Visible) {
            return;
        }
		// The panel manager looks up panels by these name strings, so they must match its panel
		// names.
		panel.BringIn("ProfileEnter");
	}

	public void BuyPoints() {
		GameManager.Instance().PlayClick();
		panel.BringIn("PurchasePoints");
	}
	
	public void Play() {
		GameManager.Instance().PlayClick();
		panel.BringIn("ServersScreen");
	}
	
	public void PilotsPressed() {
		GameManager.Instance().PlayClick();
		panel.BringIn("FriendList");
	}

	public void SquadronBt() {
		GameManager.Instance().PlayClick();
		panel.BringIn("SquadronEntry");
	}

	public void OnGUI()
	{    
		if (InputManager.IsOnGUIBackPressed()) {
			Back();
		}
		
		// Navigation keys are read only while the search field lacks focus. Next steps backwards
		// through myButtons and prev steps forwards, skipping inactive entries; at least one entry
		// must be active, or the skip loop never ends.
		if (!formMessage.HasFocus()) {
			if (InputManager.nextPressed()) {
				tabIndex--;
				while (!myButtons[tabIndex].gameObject.activeSelf) {
					tabIndex--;
				}
				SelectButton();
			} else if (InputManager.prevPressed()) {
				tabIndex++;
				while (!myButtons[tabIndex].gameObject.activeSelf) {
					tabIndex++;
				}
				SelectButton();
			}
		}
	}
	
	public void Send() {
		if (ignoringClicks) {
			return;
		}
		
		// While a request is in flight this returns with no search queued, so a commit during
		// loading is dropped.
		if (gettingMessage) {
			return;
		}
		// The list is replaced by one placeholder row whose button carries null data, so clicking
		// it hides the detail header.
		clanScrollList.ClearList(true);
		IUIListObject item=clanScrollList.CreateItem(profileItem);
		item.Data=null;
		
		ProfileInfoItem[] bts = item.gameObject.GetComponentsInChildren<ProfileInfoItem>(true);
		
		bts[0].playerName.Text="Loading...";
		bts[0].rankName.Text="Loading...";
		bts[0].rankNumber.Text="-";
		bts[0].button.Data=null;

		// The search text is trimmed before posting; OnEnable sends it empty.
		StartCoroutine(getProfileList(formMessage.Text.Trim()));

	}
	
	string calculateLastSeen(int clanid, int days) {		
		// Last seen is shown only for pilots in the viewer's own squadron: 0 days reads "Today", 1
		// reads "Yesterday", and 3 gives "Last Seen: 3 days ago.".
		if (clanid==-1) return string.Empty;
		if (clanid!=SmartFoxManager.Instance.myClanId) return string.Empty;
		
		if (days==0) {
			return "Last Seen: Today";
		}
		if (days==1) {
			return "Last Seen: Yesterday";	
		}
		return "Last Seen: "+days+" days ago.";
	}
	
	IEnumerator getProfileList(string search) {
			while(gettingMessage) {
				yield return new WaitForSeconds(0.5f);
			}
			gettingMessage=true;

			WWWForm form = new WWWForm();
			// Version 2 of this request returns the 14-line records parsed below.
			form.AddField( "version", 2 );	
			form.AddField( "search", search );	

			form.AddField( "email", SmartFoxManager.Instance.email );
			form.AddField( "passwd", SmartFoxManager.Instance.password );
			form.AddField("fbid",SmartFoxManager.Instance.fbId);
		
          	using(WWW w = new WWW(getURLProfileList, form))
          	{
			    yield return w;
			    if (string.IsNullOrEmpty (w.error))
			    {
					
					// CLEARING THE LIST
					clanScrollList.ClearList(true);
					// Empty lines are dropped here, so every field must be non-empty, or later
					// fields slide into the wrong slots.
					string[] pilots=w.text.Split(new string[] { "\n"}, StringSplitOptions.RemoveEmptyEntries);
					
		
					
					// An empty body yields no lines, and lists no pilot.
					if (pilots.Length==0 || pilots[0].Trim()=="none") {
									IUIListObject item=clanScrollList.CreateItem(profileItem);
									item.Data=null;
									ProfileInfoItem[] bts = item.gameObject.GetComponentsInChildren<ProfileInfoItem>(true);
									
									bts[0].playerName.Text="None";
									bts[0].rankName.Text=string.Empty;
									bts[0].rankNumber.Text="-";
									bts[0].button.Data=null;
					} else {
					
						// Each record takes 14 lines, so a trailing partial record is ignored;
						// with 28 lines i ends at 28 after two rows.
						for (int i=0; i<=pilots.Length-14;) {
							// Record layout: rank number, days since seen, squadron ranking, name,
							// rank name, rank id, kills, hangars, deaths, losses, wins, squadron
							// id, squadron name, and user id.
							IUIListObject item=clanScrollList.CreateItem(profileItem);
							ProfileInfoItem[] bts = item.gameObject.GetComponentsInChildren<ProfileInfoItem>(true);
							
							bts[0].rankNumber.Text=pilots[i++];
							bts[0].lastSeenDaysAgo=int.Parse(pilots[i++]);

							// The squadron ranking is shown with the pilot's details.
							i++;
							
							bts[0].playerName.Text=pilots[i++];
							string rankName=pilots[i++];
							int rankId=int.Parse(pilots[i++]);

							bts[0].rankName.Text=rankName+" ("+rankId+")";
							
							int kills=int.Parse(pilots[i++]);
							bts[0].kills=kills.ToString("#,0");
							int hangars=int.Parse(pilots[i++]);
							bts[0].hangars=hangars.ToString("#,0");
							int deaths=int.Parse(pilots[i++]);
							bts[0].deaths=deaths.ToString("#,0");
							i++; // skipped losses

							int wins=int.Parse(pilots[i++]);
							bts[0].won=wins.ToString("#,0");
							
							int myClanId=int.Parse(pilots[i++]);
							bts[0].clanid=myClanId;
							// The squadron name line is consumed in both branches, so the user id
							// stays in the record's last slot.
							if (myClanId!=-1) {
								string myClanName=pilots[i++];
								bts[0].clanname=myClanName;	
							} else {
								i++;
								bts[0].clanname=string.Empty;
							}
							
							string userid=pilots[i++];
							item.Data=userid;
							
							bts[0].userid=userid;
							
							// The button's data is the row component itself, which pilotSelectedBt
							// casts back to read the stored stats; item data keeps the plain user
							// id.
							bts[0].button.AddValueChangedDelegate(pilotSelectedBt);
							bts[0].button.Data=bts[0];
							
						}
					}
				} else {
					clanScrollList.ClearList(true);
					Debug.LogError("error getting messages:"+w.error);
				}		
			}
			
			// Runs after both success and error, laying out whatever rows now exist.
			clanScrollList.RepositionItems();
			gettingMessage=false;
	}
	
	public void pilotSelectedBt(IUIObject obj) {
		GameManager.Instance().PlayClick();
		if (ignoringClicks) {
			return;
		}
		// Cleared first, so a placeholder row with null data leaves nothing selected.
		selectedUserId=null;
		
		if (obj.Data!=null) {
			header.SetActive(true);
			// The stats come from strings stored on the row, already formatted with thousand
			// separators, so they need no second request.
			ProfileInfoItem item=(ProfileInfoItem) obj.Data;
			lbRanking2.Text=item.rankNumber.Text;
			// The row carries no squadron ranking; the detail shows none rather than another pilot's.
			lbSquadronRanking2.Text="-";
			lbName.Text=item.playerName.Text;
			lbName2.Text=lbName.Text;
			lbRankName.Text=item.rankName.Text;
			lbRankName2.Text=lbRankName.Text;
			lbKills2.Text=item.kills;
			lbHangars2.Text=item.hangars;
			lbDeaths2.Text=item.deaths;
			lbWon2.Text=item.won;
			lbSquadronName.Text=item.clanname;
			lbLastSeen.Text=calculateLastSeen(item.clanid, item.lastSeenDaysAgo);
			
			selectedUserId=item.userid;
			selectedClanId=item.clanid;
			// rankId is never set on search rows: until the pilot's info tells his squadron rank,
			// he counts as the highest, so nobody may kick him.
			if (string.IsNullOrEmpty(item.rankId)) {
				selectedRankId=(int)SmartFoxManager.RANKNAME.MarshalOfTheRoyalAirForce;
				StartCoroutine(loadPilotInfo(item.userid));
			} else {
				selectedRankId=int.Parse(item.rankId);
			}
			// Edit rights are set at once from the row's squadron, and loadPilotInfo sets them
			// again when its reply arrives.
			activateEditButton (canEdit (selectedUserId,selectedClanId));
		} 
		else {
			header.SetActive(false);
		}
	}
	
	string getRankName(int rankid) {
        // Any id not matched below is named Lieutenant.
        if (rankid == (int)SmartFoxManager.RANKNAME.MarshalOfTheRoyalAirForce) {
            return "Marshal of the Royal Air Force";
        }
        else if (rankid == (int)SmartFoxManager.RANKNAME.AirMarshal) {
            return "Air Marshal";
        }
        else if (rankid == (int)SmartFoxManager.RANKNAME.GroupCaptain) {
            return "Group Captain";
        }
        else if (rankid == (int)SmartFoxManager.RANKNAME.WingCommander) {
            return "Wing Commander";
        }
        else
            return "Lieutenant";
	}

	void activateEditPanel(bool activate) {
		// selectedRank restarts from the pilot's current squadron rank whether the panel opens or
		// closes, so an unsaved pick is discarded.
		selectedRank=selectedRankId;
		if (activate) {
			// Recursive activation shows every rank button again before the checks below hide
			// those this viewer may not grant.
			editPanel.SetActiveRecursively(true);
			profileInfoTab.SetActive(false);

			// The kick button follows canKick's stricter rule, even though the panel itself opened
			// under canEdit.
			kickButton.gameObject.SetActive(canKick (selectedUserId,selectedClanId,selectedRankId));
			kickPanel.SetActive(false);
			switchOwnerPanel.SetActive(false);

			// Viewers below AirMarshal see no rank buttons. Anyone but the top rank loses the
			// AirMarshal button and the button for his own rank, and anyone below the top rank
			// also loses GroupCaptain.
			if (SmartFoxManager.Instance.myClanRankId<(int)SmartFoxManager.RANKNAME.AirMarshal) {
				for (int i=0;i<rankButtons.Length;i++) {
					rankButtons[i].gameObject.SetActiveRecursively(false);
				}
			}

			if (SmartFoxManager.Instance.myClanRankId!=(int)SmartFoxManager.RANKNAME.MarshalOfTheRoyalAirForce) {
				rankButtons[(int)SmartFoxManager.RANKNAME.AirMarshal].gameObject.SetActiveRecursively(false);
				rankButtons[SmartFoxManager.Instance.myClanRankId].gameObject.SetActiveRecursively(false);
			}

			if (SmartFoxManager.Instance.myClanRankId<(int)SmartFoxManager.RANKNAME.MarshalOfTheRoyalAirForce) {
				rankButtons[(int)SmartFoxManager.RANKNAME.GroupCaptain].gameObject.SetActiveRecursively(false);
			}

			lbName2.Text=lbName.Text;
			lbRankName2.Text=getRankName(selectedRankId);
			
			// Applies the current rank's toggle states and label, as if that rank's button had
			// been pressed.
			if (selectedRankId==(int)SmartFoxManager.RANKNAME.MarshalOfTheRoyalAirForce) {
				rankMoraf();
			} else if (selectedRankId==(int)SmartFoxManager.RANKNAME.AirMarshal) {
				rankAirMarshal();
			} else if (selectedRankId==(int)SmartFoxManager.RANKNAME.GroupCaptain) {
				rankGroupCaptain();
			} else if (selectedRankId==(int)SmartFoxManager.RANKNAME.WingCommander) {
				rankWingCommander();
			} else {
				rankAspirant();				
			}
		} else {
			editPanel.SetActive(false);
			profileInfoTab.SetActive(true);
		}



	}
	
	void activateEditButton(bool activate) {
        editButton.gameObject.SetActive(activate);
		// AddButtonsAt removes before inserting, so enabling twice still leaves a single edit
		// entry in myButtons.
		if (activate) {
			AddButtonsAt(insertionButton,editButton);
		} else{
			RemoveButtons(editButton);
		}
	}
	
	public void CancelRank() {
		activateEditPanel(false);
	}

	/// <summary>
	/// Each rank routine sets the three permission toggles, with higher ranks setting more of them
	/// to state 0. It then stores selectedRank for SaveRank and shows the rank's name.
	/// </summary>
	public void rankAspirant() {
		cbAcceptReject.SetToggleState(1);
		cbExpelMember.SetToggleState(1);
		cbModifySquadron.SetToggleState(1);
		selectedRank=(int)SmartFoxManager.RANKNAME.Aspirant;
		lbRankSquadron.Text=getRankName(selectedRank);
	}

	public void rankWingCommander() {
		cbAcceptReject.SetToggleState(1);
		cbExpelMember.SetToggleState(1);
		cbModifySquadron.SetToggleState(1);
		selectedRank=(int)SmartFoxManager.RANKNAME.WingCommander;
		lbRankSquadron.Text=getRankName(selectedRank);
	}

	public void rankGroupCaptain() {
		cbAcceptReject.SetToggleState(0);
		cbExpelMember.SetToggleState(1);
		cbModifySquadron.SetToggleState(1);
		selectedRank=(int)SmartFoxManager.RANKNAME.GroupCaptain;
		lbRankSquadron.Text=getRankName(selectedRank);
	}

	public void rankAirMarshal() {
		cbAcceptReject.SetToggleState(0);
		cbExpelMember.SetToggleState(0);
		cbModifySquadron.SetToggleState(0);
		selectedRank=(int)SmartFoxManager.RANKNAME.AirMarshal;
		lbRankSquadron.Text=getRankName(selectedRank);
	}

	public void rankMoraf() {
		cbAcceptReject.SetToggleState(0);
		cbExpelMember.SetToggleState(0);
		cbModifySquadron.SetToggleState(0);
		selectedRank=(int)SmartFoxManager.RANKNAME.MarshalOfTheRoyalAirForce;
		lbRankSquadron.Text=getRankName(selectedRank);
	}

	public void CancelSwitchOwner() {
		switchOwnerPanel.SetActive(false);
		buttonsPanel.SetActive(true);
	}
	
	public void SwitchSquadronOwner() {
		// Sends the rank after the switch-owner confirmation; selectedRank still holds the top
		// rank picked before SaveRank opened that panel.
		if (selectedUserId==null) return;
        Debug.Log("saving rank squadron pilot id:[" + selectedUserId + "]");
		StartCoroutine(sendSaveRank(selectedUserId, selectedRank));
	}

	public void SaveRank() {
		if (selectedUserId==null) return;
		Debug.Log("saving rank squadron pilot id:["+selectedUserId+"]");
		// Granting the top rank opens a confirmation sub-panel first; other ranks are sent at
		// once.
		if (selectedRank == (int)SmartFoxManager.RANKNAME.MarshalOfTheRoyalAirForce) {
			switchOwnerPanel.SetActiveRecursively(true);
			buttonsPanel.SetActive(false);
		} else {
			StartCoroutine(sendSaveRank(selectedUserId,selectedRank));
		}
	}

	/// <summary>
	/// kickid is the pilot whose rank is saved; the form reuses the squadron endpoint with the
	/// action name "rank".
	/// </summary>
	IEnumerator sendSaveRank(string kickid, int rankid) {
		while(gettingMessage) {
			yield return new WaitForSeconds(0.5f);
		}
		gettingMessage=true;
		
		WWWForm form = new WWWForm();
		form.AddField( "version", 1 );
		
		form.AddField("iduser",SmartFoxManager.Instance.userId);
		form.AddField("saveid",kickid);
		form.AddField("rankid",rankid);
		form.AddField("actiontype","rank");
		form.AddField("squadid",SmartFoxManager.Instance.myClanId);

		form.AddField( "email", SmartFoxManager.Instance.email );
		form.AddField( "passwd", SmartFoxManager.Instance.password );
		form.AddField("fbid",SmartFoxManager.Instance.fbId);
		
		using(WWW w = new WWW(joinSquadronURL, form))
		{
			yield return w;
		    if (!string.IsNullOrEmpty (w.error)) {
		    	Debug.LogError("error:"+w.error);
		    }
			else {
				// On success the new rank becomes the selection's rank and the edit panel closes;
				// after the top rank is handed over, the viewer's own local rank drops to
				// AirMarshal, which the later rank checks read.
				selectedRankId=rankid;
				activateEditPanel(false);
				if (rankid==(int)SmartFoxManager.RANKNAME.MarshalOfTheRoyalAirForce) {
					SmartFoxManager.Instance.myClanRankId=(int)SmartFoxManager.RANKNAME.AirMarshal;
				}
			}
				
		}
		gettingMessage=false;
	}
	
	void RemoveButtons(params AutoSpriteControlBase[] buttons)
	{
		foreach (AutoSpriteControlBase button in buttons)
		{
			// List.Remove drops only the first match and ignores buttons that are not present.
			myButtons.Remove(button);
		}	
	}
	
	void AddButtonsAt(AutoSpriteControlBase insertionButton, params AutoSpriteControlBase[] buttons)
	{
		RemoveButtons(buttons);
		// Inserts just before insertionButton, which must already be in myButtons; for [A, I, B],
		// adding E gives [A, E, I, B].
		myButtons.InsertRange(myButtons.IndexOf(insertionButton), buttons);
	}
}
