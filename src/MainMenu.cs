using UnityEngine;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;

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
	// The lobby the player is in, once the server has given the side; null until then.
	public Room team;
	private Room lobby;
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
	/// Logs that there is no recorded video to share.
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
		SmartFoxManager.Connection.AddEventListener(SFSEvent.CONNECTION, OnConnection);
		SmartFoxManager.Connection.AddEventListener(SFSEvent.ROOM_JOIN, OnJoinRoom);
		SmartFoxManager.Connection.AddEventListener(SFSEvent.EXTENSION_RESPONSE, OnExtensionResponse);
		SmartFoxManager.Connection.AddEventListener(SFSEvent.LOGIN_ERROR, OnLoginError);
		SmartFoxManager.Connection.AddEventListener(SFSEvent.CONNECTION_LOST, OnConnectionLost);
	}

	private void stopListening()
	{
		if (SmartFoxManager.Connection == null) return;
		SmartFoxManager.Connection.RemoveEventListener(SFSEvent.CONNECTION, OnConnection);
		SmartFoxManager.Connection.RemoveEventListener(SFSEvent.ROOM_JOIN, OnJoinRoom);
		SmartFoxManager.Connection.RemoveEventListener(SFSEvent.EXTENSION_RESPONSE, OnExtensionResponse);
		SmartFoxManager.Connection.RemoveEventListener(SFSEvent.LOGIN_ERROR, OnLoginError);
		SmartFoxManager.Connection.RemoveEventListener(SFSEvent.CONNECTION_LOST, OnConnectionLost);
	}

	/// <summary>
	/// A server that does not answer: the stored address is dropped and the menu comes back.
	/// </summary>
	public void OnConnection(BaseEvent evt)
	{
		if ((bool)evt.Params["success"]) return;
		stopListening();
		loading.enabled = false;
		PlayerPrefs.DeleteKey("serverip");
		panel.BringIn("Menu");
	}

	/// <summary>
	/// In the lobby the server is asked for the side; its "team" reply opens the hangar.
	/// </summary>
	public void OnJoinRoom(BaseEvent evt)
	{
		Room room = (Room)evt.Params["room"];
		if (room.IsGame) return;
		lobby = room;
		ISFSObject side = new SFSObject();
		side.PutUtfString("o", friendSide ? "a" : "b");
		SmartFoxManager.Connection.Send(new ExtensionRequest("team", side));
	}

	public void OnExtensionResponse(BaseEvent evt)
	{
		if ((string)evt.Params["cmd"] != "team") return;
		stopListening();
		SmartFoxManager.Instance.ReadTeam((ISFSObject)evt.Params["params"]);
		team = lobby;
		loading.enabled = false;
		GameManager.Instance().LoadAirplaneSelectionMultiplayer(friendSide);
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
