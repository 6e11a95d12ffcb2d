/*
 * Runs the friends screen: it loads the friends list and the pending requests list from a web
 * endpoint, lets the user pick an entry and accept, reject or remove it after a confirmation
 * alert, and sends Facebook invites. OnEnable resets the UI, copies buttons into myButtons and
 * calls Send. Send starts two getFriendsList coroutines, one per list, and the gettingMessage flag
 * makes them run one after the other. A selection made in pilotSelectedBt sets selectedUserId, and
 * the accept, reject, remove and details actions read it. OnGUI and MyFocusDelegate move keyboard
 * or remote focus through myButtons.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Util;
using System;

public class FriendList : MonoBehaviour
{
	public GameObject facebookBt;
	public GameObject alertPrefab;
	public static AlertScript alertScript = null;
	private static string getURLfriendslist = SmartFoxManager.parentUrl + "/server/friendslist.php";
	private static string challengeURL = SmartFoxManager.parentUrl + "/management/challenges/challengeone.php";

	private int tabIndexValue = 0;
	/// <summary>
	/// Wraps through mod, so stepping past either end lands on the other end. For example, with 5
	/// buttons, setting -1 stores 4 and setting 5 stores 0.
	/// </summary>
	private int tabIndex {
		get {
			return mod (tabIndexValue, myButtons.Count);
		}
		set {
			tabIndexValue = mod (value, myButtons.Count);
		}
	}
	
	/// <summary>
	/// Remainder that is never negative for a positive m, unlike C#'s % operator. For example, -1 %
	/// 5 is -1, which becomes 4 here.
	/// </summary>
	private int mod(int x, int m) {
		int r = x%m;
		return r < 0 ? r+m : r;
	}

	
	public AutoSpriteControlBase insertionButton = null;
	public AutoSpriteControlBase[] buttons;
	public List<AutoSpriteControlBase> myButtons;

	public UIButton acceptBt, rejectBt;
	public ProfileSearch profileSearch;

	public GameObject header;
	public GameObject profileInfoTab;
	public SpriteText lbName, lbRankName, lbSquadronName, lbTitle;
	public MainMenu menu;
	public UIPanelManager panel;

	public UIScrollList friendsScrollList, requestsScrollList;
	public GameObject profileItem;
	public GUISkin myskin;

	/// <summary>
	/// Creates the alert from the prefab on first use and hides it. It is kept in a static field,
	/// so later reads, including from other FriendList instances, reuse the same object.
	/// </summary>
	public AlertScript alert {
		get {
			if(alertScript == null) {
				GameObject al = (GameObject) UnityEngine.Object.Instantiate (alertPrefab);
				al.transform.parent=transform;
				al.transform.localPosition = new Vector3(0,0,0);
				al.transform.localScale = Vector3.one;
				alertScript = al.GetComponent<AlertScript>();
				al.SetActive(false);
			}

			return alertScript;
		}
	}

	private string reportInfo = string.Empty;
	private Font cinemaFont;
	private string selectedUserId = null;
	private string report = null;
	private bool ignoringClicks = false;
	private bool sendingReport = false;

	private bool invitebtpressed =false;
	private bool gettingMessage =false;

	void OnEnable () {
		header.SetActive(false);

		if(alertScript != null) {
			alertScript.gameObject.SetActive(false);
		}

		friendsScrollList.gameObject.SetActive(true);
		requestsScrollList.gameObject.SetActive(false);

		acceptBt.Text = "Add";
		rejectBt.Text = "Remove";
		lbTitle.Text = "Friend's List";

		selectedUserId = null;
		gettingMessage = false;
		ignoringClicks = false;

		// Must come before setting tabIndex below, because the tabIndex setter divides by
		// myButtons.Count.
		myButtons = new  List<AutoSpriteControlBase>(buttons);
		
		lbName.Text = string.Empty;
		lbRankName.Text = string.Empty;
		lbSquadronName.Text = string.Empty;

		if(!SmartFoxManager.allowFacebook) {
			facebookBt.SetActive(false);
		}

		Send();
		tabIndex = 0;
		SelectButton();
	}

	/// <summary>
	/// Puts every UIButton in myButtons into the NORMAL state except the one at tabIndex, which
	/// gets ACTIVE and also receives UI focus.
	/// </summary>
	public void SelectButton(){
		foreach (AutoSpriteControlBase button in myButtons) {
			if(button is UIButton){
				((UIButton)button).SetControlState((myButtons[tabIndex]==button)?UIButton.CONTROL_STATE.ACTIVE:UIButton.CONTROL_STATE.NORMAL);	
			}
			
			if(myButtons[tabIndex]==button){
				UIManager.instance.FocusObject = myButtons[tabIndex];
			}
		}		
	}

	public void OnDisable(){
		friendsScrollList.ClearList(true);
		requestsScrollList.ClearList(true);
		
	}

	/// <summary>
	/// On TV input, steps tabIndex backwards until it points at the field that took focus. When the
	/// entry just before the current one is a different UITextField, it steps by two so that field
	/// is skipped.
	/// </summary>
	void MyFocusDelegate(UITextField field) { 
		if(ignoringClicks)
			return;
		if(InputManager.isTV){
			while(myButtons[tabIndex]!=field){
					if((myButtons[mod(tabIndex-1, myButtons.Count)]) as UITextField && myButtons[mod(tabIndex-1, myButtons.Count)]!=field){
						tabIndex-=2;
					}else{
						tabIndex-=1;
					}
			}
		}
	}

	public void LoadPilotInfo(string userid)
	{
		if(ignoringClicks)
			return;
	}

	public void Back()
	{
		GameManager.Instance().PlayClick();
		// Reading alert here creates the alert if it does not exist yet. While it is visible, Back
		// is ignored so the confirmation stays on screen.
		if(alert.Visible )
			return;
		
		panel.BringIn( "ProfileSearch" );
	}

	public void PilotsPressed()
	{
		GameManager.Instance().PlayClick();
		panel.BringIn( "ProfileSearch" );
	}
	
	public void FriendsTab()
	{
		GameManager.Instance().PlayClick();

		//cambiar titulo
		lbTitle.Text= LanguageScript.Instance.getLanguage("LbFriendList");
		friendsScrollList.gameObject.SetActive(true);
		requestsScrollList.gameObject.SetActive(false);

	}

	public void RequestsTab()
	{
		GameManager.Instance().PlayClick();
		//cambair título
		lbTitle.Text= LanguageScript.Instance.getLanguage("LbPendingRequests");
		friendsScrollList.gameObject.SetActive(false);
		requestsScrollList.gameObject.SetActive(true);

	}

	public void BuyPoints()
	{
		GameManager.Instance().PlayClick();
		panel.BringIn( "PurchasePoints" );
	}

	public void Play() {
		GameManager.Instance().PlayClick();
		panel.BringIn( "ServersScreen" );
	}

	public void ProfilePressed() {
		GameManager.Instance().PlayClick();
		panel.BringIn("ProfileEnter");
	}

	public void PilosPressed() {
		GameManager.Instance().PlayClick();
		panel.BringIn("ProfileSearch");
	}

	public void FacebookBt() {
		// invitebtpressed blocks repeat presses until one of the dialog or login callbacks clears
		// it.
		if (invitebtpressed || !SmartFoxManager.allowFacebook)
						return;

		invitebtpressed = true;
		GameManager.Instance ().PlayClick ();
		
		// Without a valid Facebook session it logs in first, and facebookSucceed continues to
		// InviteFriends. With a valid session it goes straight to the invite dialog.
		if(!GameManager.Instance().facebookRegistration.isFbValid()) {
			FacebookRegistration.loginSucceededEvent += facebookSucceed;
			FacebookRegistration.loginFailedEvent += facebookFailed;
			GameManager.Instance().facebookRegistration.RegisterFacebook();
		} else {
			InviteFriends();
		}

	}

	void InviteFriends() {
		FacebookRegistration.dialogCompletedEvent += dialogCompleted;
		FacebookRegistration.dialogFailedEvent += dialogFailed;
		GameManager.Instance().facebookRegistration.InviteFriends(LanguageScript.Instance.getLanguage("JoinMeFacebook"));
	}

	/// <summary>
	/// Each dialog and login handler removes both of its pair's subscriptions, so whichever outcome
	/// fires, nothing stays attached for the next press.
	/// </summary>
	public void dialogCompleted(string url) {
		invitebtpressed =false;

		FacebookRegistration.dialogCompletedEvent -= dialogCompleted;
		FacebookRegistration.dialogFailedEvent -= dialogFailed;
		if (!string.IsNullOrEmpty (url)) {
			List<string> invitedFriends=FacebookRegistration.retrieveFriendsFromUrl(url);
			int cantFriends=invitedFriends.Count;
			Debug.Log(cantFriends+" fb friends invited.");
			if(cantFriends>0 ){
				StartCoroutine(sendToServer(string.Join(",",invitedFriends.ToArray()),cantFriends));
			}
		}
	}

	/// <summary>
	/// Posts the comma-joined Facebook ids with operation "add" and challenge "2". A success
	/// response is not read; only an error is logged.
	/// </summary>
	IEnumerator sendToServer(string invitedIds,int invited) {
		WWWForm form = new WWWForm();
		form.AddField("fbid",SmartFoxManager.Instance.fbId );
		form.AddField("operation","add");
		form.AddField("challenge","2");
		form.AddField("friendlist",invitedIds );

		using ( WWW w = new WWW(challengeURL, form) ) {
			yield return w;
			
			if ( string.IsNullOrEmpty(w.error) ) {
			}
			
			else {
				Debug.LogError("error sending fb to server:"+w.error);
			}			
		}
	}

	public void dialogFailed(string error) {
		invitebtpressed =false;
		
		FacebookRegistration.dialogCompletedEvent -= dialogCompleted;
		FacebookRegistration.dialogFailedEvent -= dialogFailed;
		Debug.LogError("dialog failed:" + error);
	}

	public void facebookSucceed(string fbid,string name,string email) {
		Debug.Log("facebook succeed!!!: " +fbid);
		invitebtpressed =false;
		FacebookRegistration.loginSucceededEvent -= facebookSucceed;
		FacebookRegistration.loginFailedEvent -= facebookFailed;

		SmartFoxManager.Instance.fbId=fbid;

		InviteFriends();
	}

	public void facebookFailed(string error) {
		invitebtpressed =false;
		FacebookRegistration.loginSucceededEvent -= facebookSucceed;
		FacebookRegistration.loginFailedEvent -= facebookFailed;
	}

	public void SquadronBt() {
		GameManager.Instance().PlayClick();
		panel.BringIn("SquadronEntry");
	}

	public void OnGUI() {
		if(InputManager.IsOnGUIBackPressed()){
			Back();
		}
		if(InputManager.nextPressed()){
			// Next moves to a lower index and Prev to a higher one. Each keeps stepping, with
			// wraparound, past buttons whose GameObject is inactive.
			tabIndex--;
			while(!myButtons[tabIndex].gameObject.activeSelf){
				tabIndex--;
			}
			SelectButton();
		}else if(InputManager.prevPressed()){
			tabIndex++;
			while(!myButtons[tabIndex].gameObject.activeSelf){
				tabIndex++;
			}
			SelectButton();
		}
	}

	public void Send() {
		if(ignoringClicks)
			return;

		// Returns early while a fetch is in progress, so the placeholders below are not put in
		// over a list that is still loading.
		if(gettingMessage)
			return;

		friendsScrollList.ClearList( true );
		requestsScrollList.ClearList(true);

		IUIListObject item = friendsScrollList.CreateItem(profileItem);
		item.Data = null;
		FriendInfoItem[] bts =item.gameObject.GetComponentsInChildren<FriendInfoItem>(true);
		bts[0].playerName.Text="Loading...";
		bts[0].button.Data= null;

		item = requestsScrollList.CreateItem(profileItem);
		item.Data = null;
		bts =item.gameObject.GetComponentsInChildren<FriendInfoItem>(true);
		bts[0].playerName.Text="Loading...";
		bts[0].button.Data= null;

		// Each coroutine starts right away and runs up to its first yield. The first one sets
		// gettingMessage before it yields, so the second polls until the first finishes.
		StartCoroutine(getFriendsList("list",1));

		StartCoroutine(getFriendsList("list",0));
	}


	public void AddOrAccept() {
		GameManager.Instance().PlayClick();
		if(selectedUserId!=null){
			alert.ShowAlert(true, LanguageScript.Instance.getLanguage("SureAcceptFriendship"));
			// The delegate runs the accept request only after the user confirms the alert.
			alert.accepted += delegate() {
				StartCoroutine(getFriendsList("accept",1));
			};
		}
	}
	
	public void RemoveOrReject() {
		GameManager.Instance().PlayClick();
		if(selectedUserId!=null){
			// Chooses the action from the button label: pilotSelectedBt sets the "RejectBt" text
			// for pending requests and "RemoveBt" for accepted friends.
			if(rejectBt.Text == LanguageScript.Instance.getLanguage("RejectBt")){
				alert.ShowAlert(true, LanguageScript.Instance.getLanguage("SureRejectFriendship"));
				alert.accepted += delegate() {
					StartCoroutine(getFriendsList("reject",1));
				};
			}else{
				alert.ShowAlert(true, LanguageScript.Instance.getLanguage("SureRemoveFriendship"));
				alert.accepted += delegate() {
					StartCoroutine(getFriendsList("remove",1));
				};
			}
		}

	}

	/// <summary>
	/// Finds the request whose FriendInfoItem userid matches and marks it accepted. It removes it
	/// from requests with false as the second argument, where RemoveFromList passes true, because
	/// the same item object is then added to the friends list.
	/// </summary>
	void MoveFromPendingToFriend(string internalSelectedId){
		for(int i=0;i<requestsScrollList.Count;i++){
			IUIListObject toMove=requestsScrollList.GetItem(i);
			FriendInfoItem[] bts=toMove.gameObject.GetComponentsInChildren<FriendInfoItem>(true);
			if(bts[0].userid==internalSelectedId){
			    bts[0].accepted=true;
				requestsScrollList.RemoveItem(toMove, false,true);
				friendsScrollList.AddItem(toMove); 
				friendsScrollList.RepositionItems();
				break;
			}
		}
	}

	/// <summary>
	/// Removes only the first item whose userid matches, then lays out the remaining items again.
	/// </summary>
	void RemoveFromList(UIScrollList scrollList ,string internalSelectedId){
		for(int i=0;i<scrollList.Count;i++){
			IUIListObject toRemove=scrollList.GetItem(i);
			FriendInfoItem[] bts=toRemove.gameObject.GetComponentsInChildren<FriendInfoItem>(true);
				if(bts[0].userid==internalSelectedId){
					scrollList.RemoveItem(toRemove, true, true);
					scrollList.RepositionItems();
					break;
				}
		}
	}

	/// <summary>
	/// Sends one operation ("list", "accept", "reject" or "remove") and rebuilds the list selected
	/// by accepted: 1 for friends, 0 for requests. The operations other than "list" also send the
	/// selected friend's id.
	/// </summary>
	IEnumerator getFriendsList(string operation,int accepted) {
		// Polls every half second, so only one request to the endpoint runs at a time.
		while(gettingMessage) {
			yield return new WaitForSeconds(.5f);
		}

		gettingMessage = true;

		//creo una varable discompartida con lo que despues puedo usar para eliminarlo de la lista
		string internalSelectedId=selectedUserId;

		WWWForm form = new WWWForm( );
		form.AddField("version", 1);
		form.AddField("operation", operation);
		form.AddField("accepted", accepted);
		if(operation=="remove"){
			form.AddField("friendid", selectedUserId);
			form.AddField("list", 0);
		}else if(operation=="accept"){
			form.AddField("friendid", selectedUserId);
			form.AddField("list", 0);
		}else if(operation=="reject"){
			form.AddField("friendid", selectedUserId);
			form.AddField("list", 0);
		}

		selectedUserId=null;
		header.SetActive(false);

		SmartFoxManager.addLoginInfo(form);

		using ( WWW w = new WWW(getURLfriendslist, form) ) {
			yield return w;
			//check accepted to restore proper redeclare list
			if(string.IsNullOrEmpty(w.error ) ) {
				// Only the list named by accepted is cleared, but the records parsed below go to
				// whichever list each record's flag names.
				if(accepted == 1){
					friendsScrollList.ClearList(true);
				}else{
					requestsScrollList.ClearList(true);
				}

				// The first line is a status: "full" or "already" shows an alert, and "ok" applies
				// the operation to the visible lists. The second line is "none" when there are no
				// entries.
				string[] list = w.text.Split(new string[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);

				if (list[0].Trim()=="full"){
					alert.ShowAlert(false,  LanguageScript.Instance.getLanguage("FriendListFull"));
				}else if(list[0].Trim()=="already"){
					alert.ShowAlert(false,  LanguageScript.Instance.getLanguage("FriendRequestAlready"));
				}else if(list[0].Trim()=="ok"){
					if(operation=="accept"){
						MoveFromPendingToFriend(internalSelectedId);
					}else if(operation=="reject"){
						RemoveFromList(requestsScrollList,internalSelectedId);
					}else if(operation=="remove"){
						RemoveFromList(friendsScrollList,internalSelectedId);
					}
				}

				if(list.Length>1){
					if(list[1].Trim()=="none"){
						if(accepted == 1){
							IUIListObject item = friendsScrollList.CreateItem(profileItem);
							item.Data = null;
							FriendInfoItem[] bts=item.gameObject.GetComponentsInChildren<FriendInfoItem>(true);
							bts[0].playerName.Text="None";
							bts[0].button.Data= null;
						}else{
							IUIListObject item = requestsScrollList.CreateItem(profileItem);
							item.Data = null;
							FriendInfoItem[] bts=item.gameObject.GetComponentsInChildren<FriendInfoItem>(true);
							bts[0].playerName.Text="None";
							bts[0].button.Data= null;

						}


					}else{
						// Reads the response in blocks of 12 lines starting at index 0, so the
						// status line fills the first block's unused first slot. The slots are 0
						// unused, 1 accepted flag, 2 userid, 3 ranking, 4 pilot name, 5 rank name,
						// 6 unused, 7 clan id, 8 clan name, and 9 to 11 unused. With 24 lines,
						// blocks start at 0 and 12, and i = 24 fails 24 <= 12.
						for(int i=0;i<=(list.Length-12);){
							IUIListObject item = null;
							// The flag at slot 1 decides the target list here, and it is parsed
							// again below to set accepted.
							if(int.Parse(list[i+1])==1){
								item = friendsScrollList.CreateItem(profileItem);
							}else{
								item = requestsScrollList.CreateItem(profileItem);
							}
							FriendInfoItem[] bts=item.gameObject.GetComponentsInChildren<FriendInfoItem>(true);
							i++;
							bts[0].accepted=int.Parse(list[i++])==1;
							string userid=list[i++];
							item.Data = userid;
							bts[0].userid=userid;
							bts[0].ranking.Text=list[i++];
							bts[0].pilotName=list[i++];
							bts[0].rankName=list[i++];
							bts[0].playerName.Text=bts[0].pilotName+" ("+bts[0].rankName+")";
							i++;
							int myClanId=int.Parse(list[i++]);
							// A clan id of -1 means no squadron, so the name line is skipped and
							// the label is left empty.
							if(myClanId!=-1){
								string myClanName=list[i++];
								bts[0].clanname=myClanName;
							}else{
								i++;
								bts[0].clanname=string.Empty;
							}

							i++;
							i++;
							i++;

							bts[0].button.AddValueChangedDelegate(pilotSelectedBt);
							// Puts the FriendInfoItem on the button so pilotSelectedBt can read
							// the entry from obj.Data.
							bts[0].button.Data= bts[0];
						}
					}				
				}

			}else {
				if(accepted == 1){
					friendsScrollList.ClearList( true );
					IUIListObject item = friendsScrollList.CreateItem(profileItem);
					item.Data = null;
					FriendInfoItem[] bts=item.gameObject.GetComponentsInChildren<FriendInfoItem>(true);
					bts[0].playerName.Text= LanguageScript.Instance.getLanguage("ErrorConnection");
					bts[0].button.Data= null;
				}else{
					requestsScrollList.ClearList( true );
					IUIListObject item = requestsScrollList.CreateItem(profileItem);
					item.Data = null;
					FriendInfoItem[] bts=item.gameObject.GetComponentsInChildren<FriendInfoItem>(true);
					bts[0].playerName.Text= LanguageScript.Instance.getLanguage("ErrorConnection");
					bts[0].button.Data= null;
				}
				Debug.LogError("error getting messages:"+w.error);
			}
			
		};
		// Runs whether the request succeeded or not, so an empty list always shows a "None" row.
		if(accepted == 1){
			if(friendsScrollList.Count==0){
				IUIListObject item = friendsScrollList.CreateItem(profileItem);
				item.Data = null;
				FriendInfoItem[] bts=item.gameObject.GetComponentsInChildren<FriendInfoItem>(true);
				bts[0].playerName.Text="None";
				bts[0].button.Data= null;
			}
		}else{
			if(requestsScrollList.Count==0){
				IUIListObject item = requestsScrollList.CreateItem(profileItem);
				item.Data = null;
				FriendInfoItem[] bts=item.gameObject.GetComponentsInChildren<FriendInfoItem>(true);
				bts[0].playerName.Text="None";
				bts[0].button.Data= null;
			}
		}
		if(accepted == 1){
			friendsScrollList.RepositionItems();
		}else{
			requestsScrollList.RepositionItems();
		}
		// Releases any getFriendsList coroutine waiting in the polling loop at the top.
		gettingMessage = false;
	}

	public void Details() {
		GameManager.Instance().PlayClick();
		if(selectedUserId!=null){
			panel.BringIn("ProfileSearch");
			profileSearch.LoadPilotInfo(selectedUserId);
		}
	}

	/// <summary>
	/// Placeholder rows ("Loading...", "None", errors) carry null Data, so selecting one clears the
	/// selection and hides the header. A real entry shows its details and the buttons for its
	/// state: Remove for friends, Accept and Reject for pending requests.
	/// </summary>
	public void pilotSelectedBt(IUIObject obj) {
		GameManager.Instance().PlayClick();
		if(ignoringClicks)
			return;
			
		selectedUserId = null;
		//deselect old selection..
		
		if(obj.Data!=null) {
			header.SetActive(true);
			FriendInfoItem p=(FriendInfoItem)obj.Data;
			lbName.Text=p.pilotName;
			lbRankName.Text=p.rankName;
			lbSquadronName.Text=p.clanname;
			
			selectedUserId=p.userid;
			if(p.accepted){
				acceptBt.gameObject.SetActive(false);
				rejectBt.Text=LanguageScript.Instance.getLanguage("RemoveBt");
				
			}else{
				acceptBt.gameObject.SetActive(true);
				acceptBt.Text =  LanguageScript.Instance.getLanguage("AcceptBt");
				rejectBt.Text =  LanguageScript.Instance.getLanguage("RejectBt");
			}
		}else{
			header.SetActive(false);
		}
	}

	private void RemoveButtons(AutoSpriteControlBase[] buttons) {
		foreach (var button in buttons) {
			myButtons.Remove(button);
		}
				
	}

	/// <summary>
	/// Removes the given buttons first, so none appears twice, then inserts them just before
	/// insertionButton. insertionButton must still be in myButtons after that removal, otherwise
	/// IndexOf returns -1 and InsertRange throws.
	/// </summary>
	private void AddButtonsAt(AutoSpriteControlBase insertionButton, AutoSpriteControlBase[] buttons) {
		RemoveButtons(buttons);
		myButtons.InsertRange(myButtons.IndexOf(insertionButton), buttons);
				
	}
}
