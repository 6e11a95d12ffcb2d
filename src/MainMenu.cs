using UnityEngine;
using Sfs2X.Core;
using Sfs2X.Entities;

/// <summary>
/// The menu root: its panels, the login and registration modes, and the way into a match on the
/// chosen server.
/// </summary>
public class MainMenu : MonoBehaviour
{
	public UIPanelManager panel;
	public GUIText loading;
	public GameObject updateRequest;

	public bool showMultiplayer;
	public bool askUsernameWithFacebook;
	public bool chooseAirplane;
	public bool ignorePing;
	public bool createWithEmailAccount;
	public bool loginWithEmailAccount;
	public bool loginAccount;
	public bool loginWithFacebook;
	public bool createAccountWithFacebook;
	public bool createAccount;
	// The lobby the player is in, once logged in; null until then.
	public Room team;
	// The side asked for: friendly ("a") or enemy ("b").
	public bool friendSide = true;

	public void DisplayEntryMenu()
	{
		Display();
		panel.BringIn("Menu");
	}

	public void Display()
	{
		gameObject.SetActive(true);
		loading.enabled = false;
	}

	public void ShowUpdateRequest()
	{
		updateRequest.SetActive(true);
	}

	/// <summary>
	/// Recording was taken out of this version, so there is never a video to share.
	/// </summary>
	public void shareVideo()
	{
		SmartFoxManager.Log("no recorded video to share");
	}

	/// <summary>
	/// Connects to SmartFoxManager.ConnectionIP. A pilot who never registered is asked to log in
	/// or register first.
	/// </summary>
	public void doMultiplayer()
	{
		showMultiplayer = true;
		if (string.IsNullOrEmpty(SmartFoxManager.Instance.gamePlayer))
		{
			panel.BringIn("ChooseLoginOrRegister");
			return;
		}
		team = null;
		loading.enabled = true;
		string error = SmartFoxManager.Instance.connectMe();
		if (error != null)
		{
			loading.enabled = false;
			SmartFoxManager.Log(error);
			panel.BringIn("Menu");
			return;
		}
		beginListeningToEvents();
	}

	public void beginListeningToEvents()
	{
		stopListening();
		SmartFoxManager.Connection.AddEventListener(SFSEvent.ROOM_JOIN, OnJoinRoom);
		SmartFoxManager.Connection.AddEventListener(SFSEvent.LOGIN_ERROR, OnLoginError);
		SmartFoxManager.Connection.AddEventListener(SFSEvent.CONNECTION_LOST, OnConnectionLost);
	}

	private void stopListening()
	{
		if (SmartFoxManager.Connection == null) return;
		SmartFoxManager.Connection.RemoveEventListener(SFSEvent.ROOM_JOIN, OnJoinRoom);
		SmartFoxManager.Connection.RemoveEventListener(SFSEvent.LOGIN_ERROR, OnLoginError);
		SmartFoxManager.Connection.RemoveEventListener(SFSEvent.CONNECTION_LOST, OnConnectionLost);
	}

	/// <summary>
	/// In the lobby the hangar opens and asks the server for a team.
	/// </summary>
	public void OnJoinRoom(BaseEvent evt)
	{
		Room room = (Room)evt.Params["room"];
		if (room.IsGame) return;
		stopListening();
		team = room;
		loading.enabled = false;
		GameManager.Instance().LoadAirplaneSelectionMultiplayer(friendSide);
		GameManager.Instance().airplaneSelection.RequestRoom();
	}

	public void OnLoginError(BaseEvent evt)
	{
		stopListening();
		loading.enabled = false;
		SmartFoxManager.Log("login failed: " + evt.Params["errorMessage"]);
		panel.BringIn("LoginScreen");
	}

	public void OnConnectionLost(BaseEvent evt)
	{
		stopListening();
		loading.enabled = false;
		panel.BringIn("Menu");
	}

	void FixedUpdate()
	{
		if (SmartFoxManager.IsInitialized()) SmartFoxManager.Connection.ProcessEvents();
	}

	void OnDestroy()
	{
		stopListening();
	}
}
