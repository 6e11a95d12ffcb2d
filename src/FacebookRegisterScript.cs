/*
 * Drives a screen where the user enters a name to register, then connects to a SmartFox server and
 * reacts to the connection and login events it raises. RegisterBt validates the name and calls
 * connectMe, which resets menu state, starts a 90-second CheckPing timeout and attaches five event
 * handlers. OnConnection, OnLogin, OnLoginError, OnConnectionLost and OnLogout then set the alert
 * or wait text, update flags on mainMenu and switch screens. The waitMessage and showAlert
 * properties share parentAll: setting either to text hides the form, and OnGUI draws whichever is
 * set, alert first. Navigation input steps through the buttons array as a ring via tabIndex.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Text.RegularExpressions;
using UnityEngine.UI;
using Sfs2X;
using Sfs2X.Core;
using System.Security.Cryptography;
using System.Collections.Generic;

public class FacebookRegisterScript : MonoBehaviour
{

	
	/// <summary>
	/// Raw backing value for tabIndex. Both accessors reduce it modulo buttons.Length, so buttons
	/// must be non-empty or the % throws.
	/// </summary>
	private int tabIndexValue;
	/// <summary>
	/// Wraps in both directions: with 4 buttons, decrementing from 0 gives -1, which mod turns into
	/// 3.
	/// </summary>
	private int tabIndex {
		get {
			return mod(this.tabIndexValue, this.buttons.Length);
		}
		set {
			this.tabIndexValue = mod(value, this.buttons.Length);
		}
	}
	
	public AutoSpriteControlBase[] buttons;
	public GUISkin myskin;
	private SmartFox smartFox;
	public GameObject parentAll;
	public MainMenu mainMenu;
	
	public UITextField usernameTxt;
	
	
	private string wait;
	private string alert;
	private bool ignorePing;
	
	/// <summary>
	/// C#'s % keeps the sign of x, so a negative remainder is shifted up by m: mod(-1, 4) gives -1
	/// + 4 = 3.
	/// </summary>
	private int mod(int x, int m) {
    		int r = x%m;
	    	return r<0 ? r+m : r;
	}
	
	private string waitMessage{
		get {
			return wait;
		}
		// Any non-null text, even an empty string, hides parentAll; only null shows it again.
		set {
			this.wait = value;
			if (value != null)
				this.parentAll.SetActive(false);
			else
				this.parentAll.SetActive(true);
		}
	}
	
	private string showAlert {
		get{
			return alert;
		}
		// Clearing waitMessage first re-activates parentAll, so the SetActive(false) after it is
		// what keeps the form hidden while the alert shows.
		set {
			this.alert = value;
			if (value != null) {
				waitMessage = null;
				this.parentAll.SetActive(false);
			}
			else
				this.parentAll.SetActive(true);
			
		}
	}
	
	/// <summary>
	/// Clears the static registering and forgotPassword flags on SmartFoxManager and shows the
	/// form. On TV, the name field switches to the custom keyboard, gets focus and commit handlers,
	/// and the current tab target is highlighted.
	/// </summary>
	public void OnEnable (){
		SmartFoxManager.registering = false;
		SmartFoxManager.forgotPassword = false;
		this.parentAll.SetActive(true);
		if (InputManager.isTV){
			this.usernameTxt.customKeyboard = true;
			this.usernameTxt.AddFocusDelegate(focusDelegate);
			this.usernameTxt.AddCommitDelegate(commitDelegateEmail);
			SelectButton();
		}
	}
	
	public void OnDisable(){
		this.usernameTxt.RemoveCommitDelegate(commitDelegateEmail);
		if (InputManager.isTV){
			this.usernameTxt.RemoveFocusDelegate(focusDelegate);
		}
	}
	public void focusDelegate(UITextField field){
		StartCoroutine(Displaykeyboard(field));
	}
	
	/// <summary>
	/// Polls every half second until no key is held, then turns off the custom keyboard and hands
	/// focus to the field through UIManager.
	/// </summary>
	IEnumerator Displaykeyboard(UITextField field) {
		while (Input.anyKey) {
			yield return new WaitForSeconds(.5f);
		}
		field.customKeyboard = false;
		field.resetUponLoading = false;
		UIManager.instance.FocusObject = field;
	}
	
	/// <summary>
	/// Committing the name field moves tabIndex one step forward and highlights the next control
	/// after a one-second delay.
	/// </summary>
	public void commitDelegateEmail(IKeyFocusable control){
		Debug.LogError("commit delegate username");
		if (control == usernameTxt){
			if (InputManager.isTV)
				( (UITextField)control ).customKeyboard = true;
			this.tabIndex++;
			Invoke("SelectButton",1f);
		}
	}
	/// <summary>
	/// Puts the selected UIButton in the OVER state and every other UIButton in NORMAL. The
	/// selected control gets focus: a text field through focusDelegate, anything else through
	/// UIManager.
	/// </summary>
	public void SelectButton(){
		foreach (AutoSpriteControlBase button in this.buttons) {
			if (button is UIButton){
				((UIButton)button).SetControlState((this.buttons[tabIndex]==button)?UIButton.CONTROL_STATE.OVER:UIButton.CONTROL_STATE.NORMAL);
			}
			if (this.buttons[tabIndex] == button){
				if (buttons[tabIndex] is UITextField)
					focusDelegate((UITextField)buttons[tabIndex]);
				else
					UIManager.instance.FocusObject = buttons[tabIndex];
			}
		}
	}
	
	/// <summary>
	/// Scales from a 480x320 layout to 1024x768: CalcWidth(90) is 90*1024/480 = 192 and
	/// CalcHeight(50) is 50*768/320 = 120.
	/// </summary>
	float CalcWidth(int width){
		return (width*1024f)/480f;
	}
	
	float CalcHeight(int height){
		return (height*768f)/320f;
	}
	
	public void OnGUI()
	{
		
		// An alert takes priority over a wait message. The navigation branch runs only when both
		// are null or empty.
		if (!String.IsNullOrEmpty(this.showAlert))
		{
			SmartFoxManager.Instance.BeginGUI();
			GUI.skin = myskin;
			GUI.Box (new Rect (CalcWidth(90), CalcHeight(50), CalcWidth(300), CalcHeight(240)), "\n" + this.showAlert);
			this.mainMenu.loading.enabled = false;
			// Dismissing the alert sets it to null, which shows the form again. It then leaves for
			// the "Menu" screen unless mainMenu.showMultiplayer is set.
			if (GUI.Button (new Rect (CalcWidth(200), CalcHeight(210), CalcWidth(80), CalcHeight(30)),LanguageScript.Instance.getLanguage("Ok"))) {
				this.showAlert = null;
				if (!mainMenu.showMultiplayer)
					GameManager.Instance().BringIn("Menu");
			}
			
			SmartFoxManager.Instance.EndGUI();
		}
		else if (!String.IsNullOrEmpty(this.waitMessage))
		{
			SmartFoxManager.Instance.BeginGUI();
			GUI.skin = myskin;
			
			// While waiting, back calls InputManager.QuitPressed instead of BackBt.
			if (InputManager.IsBackPressed())
				InputManager.QuitPressed();
			
			GUI.Box (new Rect (CalcWidth(90), CalcHeight(50), CalcWidth(300), CalcHeight(220)), "\n" + this.waitMessage);
			
			SmartFoxManager.Instance.EndGUI();
		}
		else
		{
			if (InputManager.IsBackPressed())
				BackBt();
			
			// Next decrements tabIndex and previous increments it; the wrap in tabIndex keeps both
			// inside the buttons array.
			if (this.parentAll.activeSelf){
				if (InputManager.nextPressed()) {
					tabIndex--;
					SelectButton();
				}else if (InputManager.prevPressed()){
					tabIndex++;
					SelectButton();
				}
				else if (InputManager.selectOnGUIPressed()){
					// Builds a tap event and passes it to the selected control, so the select key
					// acts like touching it.
					POINTER_INFO point = new POINTER_INFO();
					point.isTap = true;
					point.evt = POINTER_INFO.INPUT_EVENT.TAP;
					this.buttons[tabIndex].OnInput(ref point);
				}
			}
			
		}
	}

	public void RegisterBt()
	{
		GameManager.Instance().PlayClick();
		// Checks run in order: empty name, then any character above U+00FF, then a '%' sign, which
		// isValidName accepts because it lies below U+00FF.
		string username = this.usernameTxt.Text.Trim();
		if (String.IsNullOrEmpty(username))
		{
			this.showAlert = LanguageScript.Instance.getLanguage("EnterNameAndEmail");
			return;
		}else if(!isValidName(username)){
			this.showAlert = LanguageScript.Instance.getLanguage("InvalidChars");
			return;
		}else if (username.IndexOf("%") > -1){
			this.showAlert = LanguageScript.Instance.getLanguage("InvalidChars");
			return;
		}
		
		// A non-null result from connectMe counts as failure. In that case the pending CheckPing
		// is cancelled and the saved "serverip" preference is deleted.
		if (this.connectMe() != null)
		{
			CancelInvoke("CheckPing");
			this.showAlert = LanguageScript.Instance.getLanguage("ErrorConnecting");
			if (PlayerPrefs.HasKey("serverip")){
				PlayerPrefs.DeleteKey("serverip");
			}
			PlayerPrefs.Save();
			return;
		}
		else
		{
			this.waitMessage = LanguageScript.Instance.getLanguage("Registering");
			SmartFoxManager.registering = true;
		}
	}

	public void BackBt()
	{
		GameManager.Instance().PlayClick();
		GameManager.Instance().BringIn("ChooseLoginOrRegister");
		mainMenu.askUsernameWithFacebook = false;
	}
	
	/// <summary>
	/// Rejects null or empty text and any string holding a character outside U+0000–U+00FF. "José"
	/// passes since é is U+00E9, while a Cyrillic letter fails.
	/// </summary>
	public bool isValidName(string s){
		if (String.IsNullOrEmpty(s))
			return false;
		Regex r = new Regex(@"([^\u0000-\u00FF])+");
		return !r.IsMatch(s);
	}
	
	/// <summary>
	/// Runs 90 seconds after connectMe unless cancelled. If ignorePing is false and mainMenu.team
	/// is still null, it disconnects; when no alert is showing, it also detaches the handlers,
	/// shows the connection error and drops "serverip".
	/// </summary>
	public void CheckPing()
	{
		SmartFoxManager.Log("checking ping");
		if (ignorePing)
		{
			return;
		}
		if (this.mainMenu.team == null) {
			SmartFoxManager.Log("game hasn't began yet!, disconnecting. Smartfox:" + smartFox );
			if (smartFox!=null){
				smartFox.Disconnect();
				if (String.IsNullOrEmpty(this.showAlert)) {
					UnregisterSFSSceneCallbacks();
					this.showAlert = LanguageScript.Instance.getLanguage("ErrorConnecting");
					if (PlayerPrefs.HasKey("serverip")){
						PlayerPrefs.DeleteKey("serverip");
					}
					PlayerPrefs.Save();
				}
			}
		}
	}

	/// <summary>
	/// Resets mainMenu's team, chooseAirplane and both ignorePing flags, restarts the 90-second
	/// CheckPing timer, and stores the trimmed name as SmartFoxManager's gamePlayer before
	/// connecting.
	/// </summary>
	public string connectMe()
	{
		SmartFoxManager.Log("FacebookRegisterScript.cs ConnectMe()");
		this.mainMenu.team = null;
		this.mainMenu.chooseAirplane = false;
		this.mainMenu.ignorePing = false;
		this.ignorePing = false;
		CancelInvoke("CheckPing");
		Invoke("CheckPing", 90.0f);
		SmartFoxManager.Instance.gamePlayer = this.usernameTxt.Text.Trim();
		string returnMessage =  SmartFoxManager.Instance.connectMe();
		if (returnMessage == null)
		{
			// Handlers are removed before being added, both times on SmartFoxManager.Connection as
			// read at that moment.
			this.UnregisterSFSSceneCallbacks();
			this.RegisterSFSSceneCallbacks();
		}
		return returnMessage;
	}

	/// <summary>
	/// The error message is optional in the event, so error stays null when the server sends none.
	/// </summary>
	public void OnConnection(BaseEvent evt)
	{
		bool success = (bool)evt.Params["success"];
		string error = null;
		if (evt.Params.Contains("errorMessage"))
		{
			error = (string)evt.Params["errorMessage"];
		}
		SmartFoxManager.Log("FacebookRegisterScript.cs: On Connection callback got success: " + success + " (error : <" + error + ">)");
		if (success)
		{
			SmartFoxManager.Log("FacebookRegisterScript Connected: Removing errors from screen");
			// Success only stores the connection here; the wait message stays until a login event
			// clears it.
			this.smartFox = SmartFoxManager.Connection;


		}
		else
		{
			// On failure, both ignorePing and CancelInvoke stop the timeout from raising a second
			// alert.
			this.showAlert = LanguageScript.Instance.getLanguage("ErrorConnecting");
			UnregisterSFSSceneCallbacks();
			ignorePing = true;
			CancelInvoke("CheckPing");
			smartFox.Disconnect();
			SmartFoxManager.Log("Main Menu Connection Error: " + error);
			if (PlayerPrefs.HasKey("serverip")){
				PlayerPrefs.DeleteKey("serverip");
			}
			PlayerPrefs.Save();
		}
	}
	
	void OnConnectionLost(BaseEvent evt)
	{
		SmartFoxManager.Log("FacebookRegisterScript: Connection lost / no connection to server");
		
		CancelInvoke("CheckPing");
		ignorePing = true;
		if (String.IsNullOrEmpty(this.showAlert)) {
			this.showAlert = LanguageScript.Instance.getLanguage("ErrorConnecting");
		}
		this.UnregisterSFSSceneCallbacks();
		
	}
	
	public void RestorePurchases(){
		SmartFoxManager.Instance.RestorePurchases();
	}
	public void OnLogin(BaseEvent evt)
	{
		SmartFoxManager.registering = false;
		
		// A missing "success" parameter counts as success.
		if (!evt.Params.Contains("success") || (bool)evt.Params["success"])
		{
			SmartFoxManager.Log("Login Script Logged in.");
			this.waitMessage = null;
			this.mainMenu.createWithEmailAccount = false;
			this.mainMenu.loginWithEmailAccount = false;
			this.mainMenu.askUsernameWithFacebook = false;
			this.mainMenu.loginAccount = false;
			this.mainMenu.loginWithFacebook = false;
			this.mainMenu.createAccountWithFacebook = false;
			this.mainMenu.createAccount = false;
			this.mainMenu.beginListeningToEvents();
			
			this.mainMenu.showMultiplayer = false;
			this.mainMenu.createWithEmailAccount = false;
			
			GameManager.Instance().BringIn("About");
		}else{
			// Each recognised code picks its own alert, flags or screen; any other text is shown
			// as the alert itself. Every branch then cancels CheckPing, sets ignorePing,
			// disconnects and saves preferences.
			string errorMessage = (string)evt.Params["errorMessage"];

			if (errorMessage == "NF"){
				this.waitMessage = null;
				this.showAlert = LanguageScript.Instance.getLanguage("AccountNotFound");
				this.mainMenu.createWithEmailAccount = false;
				this.mainMenu.loginWithFacebook = false;
				this.mainMenu.loginAccount = false;
			}else if (errorMessage != null && errorMessage.StartsWith("SERVER")){
				// The text after the first space becomes ConnectionIP: "SERVER x" stores "x". This
				// branch clears the wait text without showing an alert.
				string[] strings = errorMessage.Split(' ');
				SmartFoxManager.Instance.ConnectionIP= strings[1];
				this.waitMessage = null;
			}else if (errorMessage == "PR"){
				this.waitMessage = null;
				this.showAlert = LanguageScript.Instance.getLanguage("PasswordSent");
				this.mainMenu.createWithEmailAccount = false;
				this.mainMenu.loginWithEmailAccount = true;
			}else if (errorMessage == "ACTIVATE"){
				this.waitMessage = null;
				this.showAlert = LanguageScript.Instance.getLanguage("We've sent you an email");
				this.mainMenu.createWithEmailAccount = false;
				this.mainMenu.loginWithEmailAccount = true;
				GameManager.Instance().BringIn("LoginScreen");
			}else if (errorMessage == "REG"){
				this.mainMenu.ShowUpdateRequest();
				// With SmartFoxManager.amazon set, the stored value is tomorrow's date as
				// yyyy-MM-dd; otherwise it is "yes".
				if (SmartFoxManager.amazon)
					PlayerPrefs.SetString("dogfightregistration",DateTime.Now.AddDays(1).ToString("yyyy-MM-dd"));
				else
					PlayerPrefs.SetString("dogfightregistration","yes");
			}else if (errorMessage == "RESTORE"){
				SmartFoxManager.Instance.InitPurchases();
				// Purchases are initialised now and restored ten seconds later.
				Invoke ("RestorePurchases",10);
			}else if (errorMessage == "UP"){
				Debug.Log("up called");
				this.mainMenu.ShowUpdateRequest();
				GameManager.Instance().BringIn("About");
			}
			else if (errorMessage == "FULL"){
				this.waitMessage = null;
				this.showAlert = null;
				GameManager.Instance().BringIn("PurchaseSubscription");
			}
			else{
				this.waitMessage = null;
				this.showAlert = errorMessage;
			}
			
			CancelInvoke("CheckPing");
			ignorePing = true;
			SmartFoxManager.Log(errorMessage);
			smartFox.Disconnect();
			PlayerPrefs.Save();

		}
		
	}
	
	/// <summary>
	/// Handles the same codes as OnLogin's failure path, with three differences. A SERVER reply
	/// also shows the connection error, text containing "banned" gets " 5 minutes" appended, and
	/// the connection is not closed.
	/// </summary>
	public void OnLoginError(BaseEvent evt)
	{
		
		string errorMessage = (string) evt.Params["errorMessage"];
		Debug.LogError("error here:"+errorMessage);

		if (errorMessage == "NF"){
			this.waitMessage = null;
			this.showAlert = LanguageScript.Instance.getLanguage("AccountNotFound");
			this.mainMenu.createWithEmailAccount = false;
			this.mainMenu.loginWithFacebook = false;
			this.mainMenu.loginAccount = false;
		}else if (errorMessage == "PR"){
			this.waitMessage = null;
			this.showAlert = LanguageScript.Instance.getLanguage("PasswordSent");
			this.mainMenu.createWithEmailAccount = false;
			this.mainMenu.loginWithEmailAccount = true;
		}else if (errorMessage == "ACTIVATE"){
			this.waitMessage = null;
			this.showAlert = LanguageScript.Instance.getLanguage("We've sent you an email");
			this.mainMenu.createWithEmailAccount = false;
			this.mainMenu.loginWithEmailAccount = true;
			GameManager.Instance().BringIn("LoginScreen");
		}else if (errorMessage != null && errorMessage.StartsWith("SERVER")){
			string[] strings = errorMessage.Split(' ');
			SmartFoxManager.Instance.ConnectionIP= strings[1];
			this.waitMessage = null;
			this.showAlert = LanguageScript.Instance.getLanguage("ErrorConnecting");
		}else if (errorMessage == "REG"){
			this.mainMenu.ShowUpdateRequest();
			if (SmartFoxManager.amazon)
				PlayerPrefs.SetString("dogfightregistration",DateTime.Now.AddDays(1).ToString("yyyy-MM-dd"));
			else
				PlayerPrefs.SetString("dogfightregistration","yes");
		}else if (errorMessage == "RESTORE"){
			SmartFoxManager.Instance.InitPurchases();
			Invoke ("RestorePurchases",10);
		}else if (errorMessage == "FULL"){
			this.waitMessage = null;
			this.showAlert = null;
			GameManager.Instance().BringIn("PurchaseSubscription");
		}else if (errorMessage == "UP"){
			Debug.Log("up called");
			this.mainMenu.ShowUpdateRequest();
			GameManager.Instance().BringIn("About");
		}else{
			this.waitMessage = null;
			this.showAlert = errorMessage;
			if (showAlert != null && showAlert.Contains("banned")){
				this.showAlert = showAlert+" 5 minutes";
			}
			
		}
		SmartFoxManager.Log("Main Menu Login failed: " + errorMessage);
		CancelInvoke("CheckPing");
		ignorePing = true;
		PlayerPrefs.Save();
		
	}
	
	/// <summary>
	/// Detaches the handlers and stops the timeout, so a later CheckPing does nothing.
	/// </summary>
	void OnLogout(BaseEvent evt)
	{
		SmartFoxManager.Log("Log out");
		UnregisterSFSSceneCallbacks();
		CancelInvoke("CheckPing");
		ignorePing = true;
	}
	
	public void OnDestroy()
	{
		this.UnregisterSFSSceneCallbacks();
	}

	/// <summary>
	/// Reads SmartFoxManager.Connection each time and removes all five handlers from it; with no
	/// connection it only logs.
	/// </summary>
	private void UnregisterSFSSceneCallbacks()
	{
		SmartFoxManager.Log("FacebookRegisterScript: unregistering");
		this.smartFox = SmartFoxManager.Connection;
		if (this.smartFox != null)
		{
			this.smartFox.RemoveEventListener(SFSEvent.CONNECTION, new EventListenerDelegate(this.OnConnection));
			this.smartFox.RemoveEventListener(SFSEvent.CONNECTION_LOST, new EventListenerDelegate(this.OnConnectionLost));
			this.smartFox.RemoveEventListener(SFSEvent.LOGIN, new EventListenerDelegate(this.OnLogin));
			this.smartFox.RemoveEventListener(SFSEvent.LOGIN_ERROR, new EventListenerDelegate(this.OnLoginError));
			this.smartFox.RemoveEventListener(SFSEvent.LOGOUT, new EventListenerDelegate(this.OnLogout));
		}
		else{
			Debug.LogError("loginscript smartfox was null");
		}
	}
	
	/// <summary>
	/// Attaches the same five handlers that UnregisterSFSSceneCallbacks removes, so the two lists
	/// must be kept in step.
	/// </summary>
	private void RegisterSFSSceneCallbacks()
	{
		SmartFoxManager.Log("FacebookRegisterScript: registering");
		this.smartFox = SmartFoxManager.Connection;
		if (this.smartFox != null)
		{
			this.smartFox.AddEventListener(SFSEvent.CONNECTION, new EventListenerDelegate(this.OnConnection));
			this.smartFox.AddEventListener(SFSEvent.CONNECTION_LOST, new EventListenerDelegate(this.OnConnectionLost));
			this.smartFox.AddEventListener(SFSEvent.LOGIN, new EventListenerDelegate(this.OnLogin));
			this.smartFox.AddEventListener(SFSEvent.LOGIN_ERROR, new EventListenerDelegate(this.OnLoginError));
			this.smartFox.AddEventListener(SFSEvent.LOGOUT, new EventListenerDelegate(this.OnLogout));
		}else{
			Debug.LogError("loginscript smartfox was null");
		}
	}
	
}
