/*
 * Drives a Unity menu screen that lists game servers and hosts two chat channels, world and
 * squadron. OnEnable wires the input delegates, seeds the world list with local notices, starts a
 * 30-second server-list poll and schedules the chat bootstrap, and OnDisable unhooks them. The
 * server list arrives as seven newline-separated fields per entry, which are routed into the
 * ServerInfo slots by zone or into serverRandom. getStartID loads user and clan state, then starts
 * getMessages, which polls every 5 seconds and sends back the last seen ids kept in upTo,
 * statusUpTo, clanChatUpTo and clanStatusUpTo. Sending, reporting and the tab-focus navigation all
 * read the shared globalChat flag to pick a channel.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System;

public class ServerList : MonoBehaviour
{
	public GameObject serversPanel;
	public GameObject randomServerPanel;

	public GameObject subscribeBt;
	public GameObject forumBt;

	public ServerRandom serverRandom;
	public UIButton sendBt;
	public UIButton sendClanBt;
	
	public Color originalColor;
	public Color changedColor;
	
	public UIButton btChat;
	public UIButton btSquadronChat;
	
	public ProfileSearch profileSearch;
	/// <summary>
	/// Backing value for tabIndex; the setter always stores it already wrapped into the range of
	/// buttons.
	/// </summary>
	int tabIndexValue;
	public AutoSpriteControlBase[] buttons;
	public MainMenu menu;
	public UIPanelManager panel;
	public UIScrollList scrollList;
	public UIScrollList clanScrollList;
	public GameObject globalTab;
	public GameObject squadronTab;
	public GameObject chatItem;
	public UIButton titleSquadronBt;

	public ServerInfo[] servers;
		
	public GUISkin myskin;
	/// <summary>
	/// Last squadron chat id seen; getStartID seeds it and getMessages advances it, and it is
	/// posted back on every poll.
	/// </summary>
	string clanChatUpTo="0";
	string clanStatusUpTo="0";
	/// <summary>
	/// Transcript lines in "username&gt;message" form, kept per channel so SendReport can attach
	/// the active channel's history.
	/// </summary>
	List<string> chatLines;
	List<string> clanChatLines;
	string reportInfo=string.Empty;
	/// <summary>
	/// Static and written by both the server-list parse and getStartID, so whichever response
	/// arrives last decides its value.
	/// </summary>
	public static int waitSeconds = 0;
	
	public UITextField formMessage;
	public UITextField formClanMessage;
	Font cinemaFont;
	/// <summary>
	/// Stays null until getStartID succeeds, and getMessages does nothing while it is null, so
	/// polling cannot start before the bootstrap.
	/// </summary>
	string upTo;
	string statusUpTo;
	
	KeyboardManager osk;
	UITextField focusField;
	string report;
	bool globalChat=true;
	/// <summary>
	/// Set while a report is pending; the focus, commit, connect and info-button handlers return
	/// early until reactivateReport clears it.
	/// </summary>
	bool ignoringClicks;
	bool sendingReport;
	
	/// <summary>
	/// Lets only one getMessages request run at a time, because the 5-second loop and the one-off
	/// poll after a send can overlap.
	/// </summary>
	bool gettingMessage;
	/// <summary>
	/// The single info button currently revealed in the chat lists; tapping the same item again
	/// opens that pilot's profile.
	/// </summary>
	UIButton tempBt;
	
	/// <summary>
	/// Static initializers run once, so these URLs keep the parentUrl value read when the class was
	/// first used.
	/// </summary>
	static string getStartChatURL = SmartFoxManager.parentUrl + "/management/chat/getStartChat.php";
	static string sendURL = SmartFoxManager.parentUrl + "/management/chat/sendMessage.php";
	static string sendReportURL = SmartFoxManager.parentUrl + "/management/chat/sendReport.php";

	static string getURL = SmartFoxManager.parentUrl + "/management/chat/getChat.php";
	
	/// <summary>
	/// Wraps on both read and write; with 4 buttons, setting -1 stores 3 and setting 5 stores 1.
	/// </summary>
	int tabIndex
	{
		get
		{
			return mod(tabIndexValue, buttons.Length);
		}
		set 
		{
			tabIndexValue = mod(value, buttons.Length);
		}
	}
	
	/// <summary>
	/// C# % keeps the dividend's sign (-1 % 4 is -1), so adding m maps negatives into 0..m-1. An m
	/// of zero throws DivideByZeroException, so buttons must not be empty.
	/// </summary>
	int mod(int x, int m)
	{
	    int r = x%m;
	    return r<0 ? r+m : r;
	}
	
    void OnEnable() {
		if (!SmartFoxManager.allowPurchases) {
			subscribeBt.SetActive(false);
		}
		if (!SmartFoxManager.allowForum) {
			forumBt.SetActive(false);
		}

		// Removing before adding keeps exactly one subscription, even if OnEnable runs again.
		InputManager.OnVideoWatched -= InputManager_OnVideoWatched;
		InputManager.OnVideoWatched += InputManager_OnVideoWatched;
		
        serversPanel.SetActive(false);
        randomServerPanel.SetActive(false);
        // Resets both status ids so the first poll after re-enabling asks for status messages from
        // the start.
        clanStatusUpTo = statusUpTo="0";
        gettingMessage = false;
        ignoringClicks= false;
		chatLines = new List<string>();
		clanChatLines = new List<string>();
		// This localized placeholder doubles as the empty marker; MyFocusDelegate and sendMessage
		// compare against the same string.
		formMessage.Text = LanguageScript.Instance.getLanguage("PushToChat");
		formMessage.resetUponLoading = true;
		formMessage.SetCommitDelegate(MyCommitDelegate);
		formMessage.AddFocusDelegate(MyFocusDelegate);
		formClanMessage.Text = LanguageScript.Instance.getLanguage("PushToChat");
		formClanMessage.resetUponLoading= true;
		formClanMessage.SetCommitDelegate(MyCommitDelegate);
		formClanMessage.AddFocusDelegate(MyFocusDelegate);
		btChat.Color = originalColor;
		btChat.spriteText.Color = originalColor;
		btSquadronChat.Color = originalColor;
		btSquadronChat.spriteText.Color = originalColor;
		SelectWorldChat();
		
		// Three local notice rows; Data "0" marks them as items with no sender behind them.
		IUIListObject a = scrollList.CreateItem(chatItem,0,true);
		a.Data = "0";
		ChatItem item = a.gameObject.GetComponent<ChatItem>();
		item.msg.Text = LanguageScript.Instance.getLanguage("WelcomeChat");
		a = scrollList. CreateItem(chatItem,0,true);
		a.Data = "0";
		item = a.gameObject.GetComponent<ChatItem>();
		item.msg.Text = LanguageScript.Instance.getLanguage("PickZone");
		a = scrollList. CreateItem(chatItem,0,true);
		a.Data = "0";
		item = a.gameObject.GetComponent<ChatItem>();
		item.msg.Text = LanguageScript.Instance.getLanguage("ChatReminder");

		// The chat bootstrap waits 1 second and button focus 0.5 seconds, while LoadServers runs
		// now and keeps rescheduling itself.
		Invoke("LoadingChat",1);
		LoadServers();
		Invoke("SelectButton",0.5f);
		if (InputManager.isTV){
			formMessage.customKeyboard = true;
			formClanMessage.customKeyboard = true;
		}
		if (SmartFoxManager.useCustomKeyboard){
			// Expects a KeyboardManager in the scene when useCustomKeyboard is set, since the
			// result is used without a null check.
			osk = FindObjectOfType(typeof(KeyboardManager)) as KeyboardManager;
			osk.OnKeyboardDone += KeyboardDone;
			formMessage.customKeyboard = true;
			formClanMessage.customKeyboard = true;
		}
	}
	public void OnDisable(){
		if (osk!=null){
			osk.OnKeyboardDone -= KeyboardDone;
			osk.HideKeyboard();
		}
		InputManager.OnVideoWatched -= InputManager_OnVideoWatched;
		// Clearing here, together with the fresh lists in OnEnable, means each visit starts with
		// an empty transcript and list.
		chatLines.Clear();
		clanChatLines.Clear();
		scrollList.ClearList(true);
		clanScrollList.ClearList(true);
		formMessage.RemoveFocusDelegate(MyFocusDelegate);
		formMessage.RemoveCommitDelegate(MyCommitDelegate);
		formClanMessage.RemoveFocusDelegate(MyFocusDelegate);
		formClanMessage.RemoveCommitDelegate(MyCommitDelegate);
		// Drops the pending timed calls so neither the server poll nor the chat bootstrap fires
		// after the screen closes.
		CancelInvoke("LoadServers");
		CancelInvoke("LoadingChat");
	}
	/// <summary>
	/// Also resets btChat's colour, which getMessages changes to changedColor when world messages
	/// arrive while the squadron tab is shown.
	/// </summary>
	public void SelectWorldChat(){
		globalChat = true;
		globalTab.SetActive(true);
		squadronTab.SetActive(false);
		btChat.Color = originalColor;
		btChat.spriteText.Color = originalColor;
	}

	public void GoToForum(){
		InputManager.OpenURL(SmartFoxManager.forumUrl);
	}
	public void SelectSquadronChat(){
		// A clan id of -1 means no squadron; the notice goes into the world list and the tab does
		// not change.
		if (SmartFoxManager.Instance.myClanId==-1){//You dont have a squadron yet
			IUIListObject a = scrollList.CreateItem(chatItem,0,true);
			a.Data = "0";
			ChatItem item = a.gameObject.GetComponent<ChatItem>();
			item.msg.Text = LanguageScript.Instance.getLanguage("YouDontBelongToSquad");
		}else{
			globalChat = false;
			globalTab.SetActive(false);
			squadronTab.SetActive(true);
			btSquadronChat.Color = originalColor;
			btSquadronChat.spriteText.Color = originalColor;
		}
	}


	public void buyMonthly()
	{
		panel.BringIn("Menu"); //to close the menu popup (in case it was open)
		SmartFoxManager.Instance.PurchaseMonthly();
	}

	public void Subscribe()
	{
		GameManager.Instance().PlayClick();
		// Static guard; once set, later taps return without buying, and nothing here resets it.
		if (SmartFoxManager.upgradePurchasesCalled)
		{
			return;
		}
		SmartFoxManager.upgradePurchasesCalled = true;
		SmartFoxManager.Instance.InitPurchases ();
		// Per the flags, these stores buy at once; the other stores call buyMonthly after a fixed
		// 5-second wait for purchase setup.
		if (SmartFoxManager.amazon || SmartFoxManager.isSamsungApp)
		{
			// No need to wait for the billing service because everything goes native
				buyMonthly ();
		}
		else
		{
			// wait 5 seconds (for the call to finish)
			Invoke ("buyMonthly", 5);
		}
	}

	/// <summary>
	/// After an ad, reports the watch to the server, refreshes the server list once outside the
	/// 30-second cycle and refreshes the random server's time label.
	/// </summary>
	private void InputManager_OnVideoWatched()
	{
		Debug.LogError("on video watched");
		StartCoroutine(adWatchedRemote());
		StartCoroutine(loadServerList());
		serverRandom.updateTime();
	}

	IEnumerator adWatchedRemote() {
		Debug.LogError("sending adwatched to server");
		WWWForm form = new WWWForm();
		// same version as PurchaseManager.cs
		form.AddField("version", "2");
		// Setting months and points to -1 so that the server identifies it as an addBalance.php Ad watched and not an actual purchase with real non-bonused points or a subscription
		form.AddField("months", -1);
		form.AddField("points", -1234);
		form.AddField("receipt", "none");
		SmartFoxManager.addLoginInfo(form);

		// The response is only logged; there is no retry and no change in local state.
		using (WWW serverWWW = new WWW(SmartFoxManager.parentUrl+"/server/updatepoints.php", form))
		{
			yield return serverWWW;
			Debug.LogError("purchasemanager.cs here subscription");
			
			if (string.IsNullOrEmpty(serverWWW.error)){
				Debug.LogError("purchasemanager.cs text:"+serverWWW.text);
			}else{
				Debug.LogError("purchasemanager.cs error:"+serverWWW.error);
			}
		}
	}
	
	private void MyFocusDelegate( UITextField field ){
		if (ignoringClicks){
			return;
		}
		if (field == formMessage && formMessage.Text == LanguageScript.Instance.getLanguage("PushToChat")){
			formMessage.Text = "";
		}
		if (field == formClanMessage && formClanMessage.Text == LanguageScript.Instance.getLanguage("PushToChat")){
			formClanMessage.Text = "";
		}
		// Started by name, so the coroutine can read the field passed as its argument.
		StartCoroutine("Displaykeyboard",field);
	}
	/// <summary>
	/// Shows the custom keyboard when one exists; otherwise it polls every 0.5 seconds until no key
	/// is held, then gives the field native input focus.
	/// </summary>
	IEnumerator Displaykeyboard(UITextField field){
		if (osk != null){
			osk.ShowKeyboard(field);
		}else{
			//delay, wait for touches to stop
			while(Input.anyKey){
				yield return new WaitForSeconds(0.5f);
			}
			field.customKeyboard = false;
			field.hideInput = false;
			UIManager.instance.FocusObject = field;
		}
		// A userId of "0" means getStartID has not assigned a user, so a notice is shown in the
		// active list and the field is emptied.
		if (SmartFoxManager.Instance.userId=="0"){
			if (globalChat){
				IUIListObject a = scrollList.CreateItem(chatItem,0,true);
				a.Data = "0";
				ChatItem item = a.gameObject.GetComponent<ChatItem>();
				item.msg.Text = LanguageScript.Instance.getLanguage("SelectZoneRight");
				formMessage.Text = string.Empty;
			}else{
				IUIListObject a = clanScrollList.CreateItem(chatItem,0,true);
				a.Data = "0";
				ChatItem item = a.gameObject.GetComponent<ChatItem>();
				item.msg.Text = LanguageScript.Instance.getLanguage("SelectZoneRight");
				formClanMessage.Text = string.Empty;
			}
		}
	}
	/// <summary>
	/// Unsubscribes both prompt events first, so one prompt answer is handled once; the text is
	/// then committed like typed input.
	/// </summary>
	public void promptFinishedWithText(string text){
		EtceteraAndroidManager.promptFinishedWithTextEvent -= promptFinishedWithText;
		EtceteraAndroidManager.promptCancelledEvent -= promptCancelled;
		
		focusField.Text = text;
		MyCommitDelegate(focusField);
		focusField = null;
	} 
	public void promptCancelled(){
		EtceteraAndroidManager.promptFinishedWithTextEvent -= promptFinishedWithText;
		EtceteraAndroidManager.promptCancelledEvent -= promptCancelled;
		focusField = null;
	}
	public void KeyboardDone (){
		osk.HideKeyboard();
	}
	private void MyCommitDelegate( IKeyFocusable field ){
		if (ignoringClicks){
			return;
		}
		// Only the field of the visible tab commits; a commit from the squadron field while the
		// world tab is shown is ignored.
		if ((globalChat && field == formMessage) ||(!globalChat && field == formClanMessage)){
			if (InputManager.isTV || InputManager.isOculus){
				(field as UITextField).customKeyboard = true; //too late for android, only way of resetting it
			}
			string a = field.Content;
			a = a.Trim ();
			// Whitespace-only input does not send, but Send later reads the untrimmed field text.
			if (a.Length>0){
				Send();
			}
		}
	}
	public void LoadingChat(){
		StartCoroutine("getStartID");
	}

	public void ConnectTo(string ip, bool fastest)
	{
		if (ignoringClicks){
			return;
		}
		int serveridx = 0;
		if(fastest)
		{
			// Picks the lowest serverPingSpeed below 100000; with pings 80, 45 and 120 it picks
			// index 1, and if none is lower, index 0 stays.
			int lastspeed = 100000;
			for(int i = 0 ; i < servers.Length ; i++)
				if(servers[i].serverPingSpeed < lastspeed)
				{
					lastspeed = servers[i].serverPingSpeed;
					serveridx = i;
				}
			ip = servers[serveridx].GetIp();
			SmartFoxManager.Instance.ConnectionIP = ip;
		}
		else
			SmartFoxManager.Instance.ConnectionIP = ip;

		menu.doMultiplayer();
	}
	public void LoadServers()	
	{		
		// Cancelling first keeps a single pending timer even when this runs while an earlier
		// Invoke is still queued.
		CancelInvoke("LoadServers");	
		StartCoroutine("loadServerList");
		Invoke("LoadServers", 30.0f);			
	}	
	/// <summary>
	/// Switches panels only when their state differs from the request, so calling it for every
	/// record is cheap. For allServers true with the panel hidden, false == !true holds and the
	/// panel is shown, and slots never pinged are shown as down.
	/// </summary>
	void EnableServers(bool allServers)
	{
		if (serversPanel.activeSelf == !allServers) // serverpanel is the opposite to allServers
		{
			serversPanel.SetActiveRecursively(allServers); 			
			for(int i = 0; i < servers.Length; i++) 				
			{
				if(!servers[i].pingedOnce)
				{
					servers[i].speed.Capacity = CapacityScript.CapacityEnum.Empty; 	
					servers[i].serverDown = true;
				}
			}
		}
		if (randomServerPanel.activeSelf == allServers) // randompanel is the same as allServers
		{
			randomServerPanel.SetActiveRecursively(!allServers);
		}

	}
	 

	IEnumerator loadServerList() 
	{ 
        WWWForm form = new WWWForm();
        form.AddField("version", 3); // servers that do not implement this will only return the standard servers
        form.AddField("iduser", SmartFoxManager.Instance.userId);
		using (WWW serverWWW = new WWW(SmartFoxManager.parentUrl+"/management/serverlist.php",form)) 
		{ 
			yield return serverWWW;
			if (string.IsNullOrEmpty(serverWWW.error)) {
				string content = serverWWW.text;
				if (!string.IsNullOrEmpty(content)) {
					string[] list = content.Trim().Split('\n'); // gets rid of trailing newline (there is a newline in the SQL field after "dedicated" - modifying the server to change this could cause issues with older game versions - instead it is removed here
					int i = 0;
					// Everything is cleared before rebuilding, so a server missing from this
					// response keeps no IP and is marked down by the final pass.
					SmartFoxManager.Instance.addressList.Clear();
					foreach (ServerInfo s in servers)
						s.ClearIps(); // remove all IPs that were configured.  For the servers returned, status updates determine whether they should be listed or not.
					serverRandom.ClearIps ();
					int expires = 0;
					// Each record is seven lines, and the bound keeps a full record ahead. For 14
					// lines, i goes 0, 7, 14 and stops, and a trailing partial record is dropped.
					// A non-numeric field makes int.Parse throw and ends the coroutine.
					while(i <= list.Length - 7) {
						string servername = list[i++]; 
						string  ip = list[i++]; 
						int percent = int.Parse (list[i++]);
						int status = int.Parse (list[i++]);
						int zone = int.Parse (list[i++]);
						waitSeconds = int.Parse (list[i++]);
						expires = int.Parse (list[i++]); // 0 not premium (pingable), 1 to max int premium but never ping, -1 standard but not premium (same as old behavior)

						// Runs for every record, so the last record's expires value decides which
						// panel ends up visible.
						EnableServers(expires >=0 && !InputManager.isOculus); // serverpanel needs to be disabled if server is premium-only

						if (expires >= 0 && !InputManager.isOculus) {
							int serveridx = 0;
							// No break: every slot whose zone matches gets this IP.
							while (serveridx < servers.Length){
								if (servers [serveridx].zone == zone){
									if (status == 0){
										// A down record blanks the slot only if no earlier record
										// in this response gave it an IP.
										if (servers[serveridx].GetIp() ==null){
											servers[serveridx].capacity.Capacity = CapacityScript.CapacityEnum.Empty;
											servers[serveridx].speed.Capacity = CapacityScript.CapacityEnum.Empty;
											servers[serveridx].serverDown = true;
										}
									}else{
										SmartFoxManager.Instance.addressList.Add (ip);
										servers[serveridx].AddIp(ip);
										servers[serveridx].serverDown = false;
										// Maps load to the gauge: 15 gives Little, 35 gives Half,
										// 60 gives Full.
										if (percent <= 20) {
											servers[serveridx].capacity.Capacity = CapacityScript.CapacityEnum.Little;
										} else if (percent <= 40) {
											servers[serveridx].capacity.Capacity = CapacityScript.CapacityEnum.Half;
										} else {
											servers[serveridx].capacity.Capacity = CapacityScript.CapacityEnum.Full;
										}
										servers[serveridx].InvokePinger();
										servers[serveridx].updateTime();
										
									}
								}
								serveridx++;
							}
						}



						else if (status != 0){
							SmartFoxManager.Instance.addressList.Add (ip);
							serverRandom.AddIp(ip);
							serverRandom.serverDown = false;
						}
					}
					// Final pass: a slot counts as up exactly when any record gave it an IP.
					int serverx = 0;
					while (serverx < servers.Length){
						if (servers[serverx].GetIp() == null){
							servers[serverx].serverDown = true;
						}else{
							servers[serverx].serverDown = false;
						}
						serverx++;
					}
					// Uses expires from the last record; with no records it stays 0, so the random
					// pinger is not started.
					if (expires <0 || InputManager.isOculus)
					{
						serverRandom.InvokePinger();
						// disable "Updated: x time ago" for vr (should change this only when expires <0, probably)
						if (!InputManager.isOculus){
							serverRandom.updateTime();
						}
					}
				}
			}else{
				Debug.LogError("Error getting server list:"+serverWWW.error);
				DisableAllServers();
			}
		} 
	} 

	/// <summary>
	/// Called when the list request fails, so no slot shows stale capacity or speed.
	/// </summary>
	public void DisableAllServers(){
		for(int i = 0; i < servers.Length; i++) {
			servers[i].capacity.Capacity = CapacityScript.CapacityEnum.Empty;
			servers[i].speed.Capacity = CapacityScript.CapacityEnum.Empty;
			servers[i].serverDown = true;
		}
	}
	
	private float CalcWidth(float width){
		return width*1024/480;
	}
	
	private float CalcHeight(float height){
		return height*768/320;
	}
	
	public void Back()
	{		
		GameManager.Instance().PlayClick();
		// Logged-in users go back to their profile and others to the main menu.
		if (SmartFoxManager.Instance.userId != "0")
			panel.BringIn("ProfileEnter");
		else
			panel.BringIn("Menu");
	}	
	
	/// <summary>
	/// Highlights the button at tabIndex as OVER and gives it UI focus. The others are set to
	/// NORMAL, and controls that are not UIButtons only ever receive focus.
	/// </summary>
	public void SelectButton()
	{
		foreach(AutoSpriteControlBase a in buttons) {
			if (a is UIButton)
				((UIButton)a).SetControlState(buttons[tabIndex] == a ? UIButton.CONTROL_STATE.OVER : UIButton.CONTROL_STATE.NORMAL);
			if (buttons[tabIndex] == a) {
				UIManager.instance.FocusObject = buttons[tabIndex];
			}
		}
	}
	public void OnGUI(){	
		if (InputManager.IsOnGUIBackPressed())
		{
			Back();
		}
		// Tab navigation works only while neither chat field has focus, so typed keys are not
		// taken as navigation.
		if (!formMessage.HasFocus() && !formClanMessage.HasFocus()){//normal keys
			if(InputManager.nextPressed())
			{
				tabIndex ++;
				// Skips inactive buttons and wraps through tabIndex; with 4 buttons at index 3 and
				// button 0 inactive, next lands on 1.
				while(!buttons[tabIndex].gameObject.activeSelf){
					tabIndex ++;
				}
				SelectButton();
			}else if(InputManager.prevPressed())
			{
				tabIndex --;
				while(!buttons[tabIndex].gameObject.activeSelf){
					tabIndex --;
				}
				SelectButton();
				
			}else if (InputManager.selectOnGUIPressed() && !formMessage.HasFocus() && !formClanMessage.HasFocus()){
				// Builds a tap event so the focused control acts as if it had been touched.
				POINTER_INFO ptr = new POINTER_INFO();
				ptr.isTap = true;
				ptr.evt = POINTER_INFO.INPUT_EVENT.TAP;
	            buttons[tabIndex].OnInput(ref ptr);
			}
		}

	}		
	
	
	IEnumerator getStartID(){
        WWWForm form = new WWWForm();
		SmartFoxManager.addLoginInfo(form);
		form.AddField("lang",LanguageScript.Instance.defaultLanguage);
	    using(WWW w = new WWW(getStartChatURL, form)) {
	            yield return w;
			if( string.IsNullOrEmpty(w.error) ) {

	            // Lines by index: 0 userId, 1 upTo, 2 clanChatUpTo, 3 banned, 4 chat enabled, 7
	            // rank, 8 clan id, 9 savings, 10 clan name, 11 wait seconds. Fewer than 12 lines
	            // throws IndexOutOfRangeException.
	            string[] values = w.text.Split(new[]{"\n"}, StringSplitOptions.None);
				SmartFoxManager.Instance.userId = values[0];
				upTo = values[1];
				clanChatUpTo = values[2];
				string banned=values[3];
				string chatenabled=values[4];
				string rankid = values[7];
				SmartFoxManager.Instance.rankId = Int32.Parse(rankid);
				string clanid = values[8];
				SmartFoxManager.Instance.myClanId = Int32.Parse(clanid);
				string savings = values[9];
				SmartFoxManager.Instance.savings = Int32.Parse(savings);
				string clanname = values[10];
				SmartFoxManager.Instance.myClanName = clanname;
				waitSeconds = Int32.Parse(values[11]);
				if (chatenabled=="1" && banned=="0"){//banned does not get locked in channel (weird?), but will be blocked from server connection or even from the android marketplace
					if (!string.IsNullOrEmpty(clanname)){
						IUIListObject a = clanScrollList.CreateItem(chatItem,0,true);
						a.Data = "0";
						UIButton[] bts = a.gameObject.GetComponentsInChildren<UIButton>(true);
						// The row prefab holds at least two buttons; the one named BgBt gets the
						// welcome text.
						UIButton bt = bts[0].name == "BgBt" ? bts[0]:bts[1];
						bt.Text = "Welcome to "+clanname;
					}
					// Polling starts only when chat is enabled and the user is not banned;
					// otherwise the bootstrap is retried after 30 seconds.
					StartCoroutine("getMessages",true);
				}else{
					yield return new WaitForSeconds(30);
					StartCoroutine("getStartID");
				}

			} else {
			    Debug.LogError("there was a problem getting the start ID:" + w.error);
				// A failed request retries after 3 seconds, with no limit on attempts.
				yield return new WaitForSeconds(3);
				StartCoroutine("getStartID");
			}
		}
	}


	/// <summary>
	/// True only for the user's own clan and a clan rank above 3; the id is compared as a string.
	/// </summary>
	bool canEditSquadron(string clanid){
		return clanid == ""+SmartFoxManager.Instance.myClanId && SmartFoxManager.Instance.myClanRankId > 3;
	}
	IEnumerator getMessages(bool repeat) {
		if (upTo!=null && clanChatUpTo!=null){
			// Waits in 0.5-second steps while another poll holds gettingMessage, so ids are not
			// read and advanced by two requests at once.
			while (gettingMessage){
				yield return new WaitForSeconds(0.5f);
			}
			gettingMessage=true;

			var form = new WWWForm();
			form.AddField("version", "3"); // used to ensure client is up to date
			form.AddField("upTo", upTo);
			form.AddField("statusUpTo", statusUpTo);
			form.AddField("clanid", SmartFoxManager.Instance.myClanId);
			form.AddField("clanUpTo", clanChatUpTo);
			form.AddField("clanStatusUpTo", clanStatusUpTo);
			form.AddField("lang", LanguageScript.Instance.defaultLanguage);
			using (WWW w = new WWW (getURL, form)) {
				yield return w;
				if (string.IsNullOrEmpty (w.error)) {
					string[] values = w.text.Split(new[]{"\n"},StringSplitOptions.None);
					
					int i = 0;
					string globprev = "";
					string squadprev = "";


					// Records are six lines: id, clan id, user id, username, message, seconds ago,
					// with the type on the next line. The clan id of the current record decides
					// the channel, and "-1" means world. Twelve lines give two records.
					while (i <= values.Length - 6) {
						if (values[i+1] != "-1") {// clan chat message
							bool smooth = clanScrollList.Count > 1; 
							string msgid = values[i++];
							string clanid = values[i++];
							string userid = values[i++];
							// Logged before the index moves, so values[i] is the username and
							// values[i + 1] is the message.
							clanChatLines.Add (values[i] + ">" + values[i + 1]);
							string username = values[i++];
							string msg = values[i++];
							int secondsAgo = Int32.Parse (values[i++]);
							int msgtype = Int32.Parse (values[i++]);
							// APP messages advance clanStatusUpTo and all others advance
							// clanChatUpTo, so the server can page the two streams separately.
							if (msgtype == (int)SmartFoxManager.msgtypes.APP) {
								clanStatusUpTo = msgid;
							} else {
								clanChatUpTo = msgid;
							}
							// APP messages are shown only to users who can edit the squadron.
							// Repeated identical USER messages in one response are collapsed,
							// while non-USER messages always show.
							if ((msgtype != (int)SmartFoxManager.msgtypes.APP) || canEditSquadron (clanid)) {
								if (msg != squadprev || msgtype != (int)SmartFoxManager.msgtypes.USER) {
									squadprev = msg;
									if (msgtype != (int)SmartFoxManager.msgtypes.USER ||
									    SmartFoxManager.Instance.EnabledWorldChat) { // global chat active.
										IUIListObject a = clanScrollList.CreateItem(chatItem, 0, smooth);
										ChatItem item = a.gameObject.GetComponent<ChatItem> ();
										item.SetItem (username, userid, msg,
										              msgtype, secondsAgo, clanid); 
										if (msgtype == (int)SmartFoxManager.msgtypes.USER) {
											item.msg.AddValueChangedDelegate (activateBt);
										}
										a.Data = item;
										
									}
								}
							}
							// Marks the squadron tab button when clan traffic arrives while the
							// world tab is shown; SelectSquadronChat restores the colour.
							if (SmartFoxManager.Instance.EnabledWorldChat && globalChat) {
                                btSquadronChat.Color = changedColor;
                                btSquadronChat.spriteText.Color = changedColor;
							}

						} else {
							bool smooth = scrollList.Count > 1;
							// World records advance upTo directly, and non-USER types also move
							// statusUpTo to the same id.
							upTo = values [i++];
							string clanid = values [i++];
							string userid = values [i++];

							chatLines.Add (values [i] + ">" + values [i + 1]);
							
							string username = values [i++];
							string msg = values [i++];
							int secondsAgo = Int32.Parse (values [i++]);
							int msgtype = Int32.Parse (values [i++]);
							if (msgtype != (int)SmartFoxManager.msgtypes.USER) {
								statusUpTo = upTo;
							}
							// World duplicates are collapsed whatever their type, unlike the
							// squadron branch.
							if (msg != globprev) {
								globprev = msg;
								if (msgtype != (int)SmartFoxManager.msgtypes.USER ||
								    SmartFoxManager.Instance.EnabledWorldChat) { // global chat active.
									IUIListObject a = scrollList.CreateItem (chatItem, 0, smooth);
									ChatItem item = a.gameObject.GetComponent<ChatItem> ();
									item.SetItem (username, userid, msg,
									              msgtype, secondsAgo);
									if (msgtype == (int)SmartFoxManager.msgtypes.USER) {
										item.msg.AddValueChangedDelegate (activateBt);
									}
									a.Data = item;
	
								}
							}
							if (SmartFoxManager.Instance.EnabledWorldChat && !globalChat) {
                                btChat.Color = changedColor;
                                btChat.spriteText.Color = changedColor;
							}
						}

					}
					
				} else {
					Debug.LogError ("error getting messages:" + w.error);
				}
			}
			// The flag is released before the 5-second wait so a send-triggered poll can run
			// meanwhile. repeat is false for those one-off polls, so they do not start a second
			// loop.
			scrollList.RepositionItems ();
			clanScrollList.RepositionItems ();
			gettingMessage = false;
			yield return new WaitForSeconds (5);
			if (repeat) {
				StartCoroutine ("getMessages",true);
			}
		}

	}
	/// <summary>
	/// Ends the report lock and hides any revealed info button; reportThisGuy schedules it 2
	/// seconds after sending.
	/// </summary>
	public void reactivateReport(){
			sendingReport = false;
			if (tempBt != null){
				tempBt.gameObject.SetActive(false);
				tempBt = null;
			}
			ignoringClicks = false;
	}
	public void activateBt(IUIObject obj){
		if (ignoringClicks){
			return;
		}

		// A second tap on the same item opens the profile of the pilot behind that button's
		// ChatItem; otherwise the previous button is hidden and this one is shown labelled Info.
		if (tempBt == obj.Data) {
			panel.BringIn ("ProfileSearch");
			profileSearch.LoadPilotInfo (((ChatItem)tempBt.Data).userid);
		}else{ 
			if (tempBt != null){
				tempBt.gameObject.SetActive(false);
			}
			tempBt = obj.Data as UIButton;
			tempBt.gameObject.SetActive(true);
			tempBt.Text = "Info";
		}
	}
	public void reportThisGuy(IUIObject obj){
			// obj.Data carries the reported user id as a string. Clicks lock at once, and only the
			// isOculus path sends the report and schedules the unlock.
			if (obj.Data != null &&!ignoringClicks){
				ignoringClicks = true;
				report = obj.Data as string;
				reportInfo = string.Empty;
				if (InputManager.isOculus){
						reportInfo = "from oculus";
						Invoke ("reactivateReport", 2);
						StartCoroutine(SendReport(report, reportInfo));
				}
			}
	}
	public void Send() {
		StartCoroutine("sendMessage");
	}
	
	IEnumerator SendReport(string reportedUser, string reason){
		SmartFoxManager.Log("Sending report for:"+reportedUser);
		WWWForm form = new WWWForm();
		form.AddField("lang",LanguageScript.Instance.defaultLanguage);
		form.AddField("reportedUser",reportedUser);
		form.AddField("whoReported",SmartFoxManager.Instance.userId);
		form.AddField("reason",reason);
		System.Text.StringBuilder msg = new System.Text.StringBuilder();
		// Attaches the whole transcript of the visible channel, one line per entry.
		if (globalChat){
			foreach(string line in chatLines){
				msg.AppendLine(line);
			}
		}else{
			foreach(string line in clanChatLines){
				msg.AppendLine(line);
			}
		}
		form.AddField("chat",msg.ToString());
		using( WWW w = new WWW(sendReportURL,form) ) {
			yield return w;
			if( string.IsNullOrEmpty(w.error) ) {
			}else{
				Debug.LogError("error sending report:"+w.error);
			}
		}
	}
	IEnumerator sendMessage() {
		// Three outcomes: not logged in gives a notice, world chat disabled gives a notice on
		// either tab, and otherwise the message is posted.
		if (SmartFoxManager.Instance.userId != "0"){
			if (!SmartFoxManager.Instance.EnabledWorldChat){
				if (globalChat){
					IUIListObject a = scrollList.CreateItem(chatItem,0,true);
					a.Data = "0";
					ChatItem item = a.gameObject.GetComponent<ChatItem>();
					item.msg.Text = LanguageScript.Instance.getLanguage("WorldChatDisabled");
					formMessage.Text = string.Empty;
				}else{
					IUIListObject a = clanScrollList.CreateItem(chatItem,0,true);
					a.Data = "0";
					ChatItem item = a.gameObject.GetComponent<ChatItem>();
					item.msg.Text = LanguageScript.Instance.getLanguage("WorldChatDisabled");
					formClanMessage.Text = string.Empty;
				}
			}else{
				string message = globalChat? formMessage.Text : formClanMessage.Text;
				// The placeholder counts as empty and is cleared instead of being sent.
				if (message!=LanguageScript.Instance.getLanguage("PushToChat")){
					var form = new WWWForm();
					form.AddField("lang",LanguageScript.Instance.defaultLanguage);
					form.AddField("nickname", SmartFoxManager.Instance.userId);
					form.AddField("message", message);
					if (globalChat){
						// A clan id of -1 files the message under world chat, matching the "-1"
						// check in getMessages.
						form.AddField("clanid", -1);
						// The field is cleared before the request, so the text is gone even if the
						// send fails.
						formMessage.Text = "";
					}else{
						form.AddField("clanid", SmartFoxManager.Instance.myClanId);
						formClanMessage.Text = "";
					}
					using (WWW w = new WWW (sendURL, form)) {
						yield return w;
						if (string.IsNullOrEmpty (w.error)) {
							// A single non-repeating poll shows the new message without waiting
							// for the 5-second loop.
							StartCoroutine ("getMessages", false);

						} else {
							Debug.LogError ("error sending message:" + w.error);
						}
					}
				}else{
					if (globalChat){
						formMessage.Text = string.Empty;
					}else{
						formClanMessage.Text = string.Empty;
					}
				}

			}
		}else{
			if (globalChat){
				IUIListObject a = scrollList.CreateItem(chatItem,0,true);
				a.Data = "0";
				ChatItem item = a.gameObject.GetComponent<ChatItem>();
				item.msg.Text = LanguageScript.Instance.getLanguage("SelectZoneRight");
				formMessage.Text = string.Empty;
			}else{
				IUIListObject a = clanScrollList.CreateItem(chatItem,0,true);
				a.Data = "0";
				ChatItem item = a.gameObject.GetComponent<ChatItem>();
				item.msg.Text = LanguageScript.Instance.getLanguage("SelectZoneRight");
				formClanMessage.Text = string.Empty;
			}
		}
	}
	
}
