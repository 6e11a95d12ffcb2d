// Stand-in for the SmartFoxServer 2X client (Sfs2X): requests go to the in-process stand-in server
// registered under the host and port; events queue up and are dispatched on the caller's thread in
// ProcessEvents(), as in Unity.
using System.Collections;
using System.Collections.Generic;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using Sfs2X.Requests;

namespace Sfs2X.Core
{
	public delegate void EventListenerDelegate(BaseEvent evt);

	public class BaseEvent
	{
		public BaseEvent(string type, IDictionary parameters) { Type = type; Params = parameters ?? new Hashtable(); }
		public string Type { get; private set; }
		public IDictionary Params { get; private set; }
	}

	public class SFSEvent : BaseEvent
	{
		public const string CONNECTION = "connection";
		public const string CONNECTION_LOST = "connectionLost";
		public const string LOGIN = "login";
		public const string LOGIN_ERROR = "loginError";
		public const string LOGOUT = "logout";
		public const string ROOM_JOIN = "roomJoin";
		public const string ROOM_CREATION_ERROR = "roomCreationError";
		public const string USER_ENTER_ROOM = "userEnterRoom";
		public const string USER_EXIT_ROOM = "userExitRoom";
		public const string USER_VARIABLES_UPDATE = "userVariablesUpdate";
		public const string ROOM_VARIABLES_UPDATE = "roomVariablesUpdate";
		public const string PUBLIC_MESSAGE = "publicMessage";
		public const string ADMIN_MESSAGE = "adminMessage";
		public const string MODERATOR_MESSAGE = "moderatorMessage";
		public const string EXTENSION_RESPONSE = "extensionResponse";
		public SFSEvent(string type, IDictionary parameters) : base(type, parameters) { }
	}
}

namespace Sfs2X.Requests
{
	public interface IRequest { }

	public class LoginRequest : IRequest
	{
		public readonly string UserName, Password, ZoneName;
		public readonly ISFSObject Params;
		public LoginRequest(string userName, string password, string zoneName, ISFSObject parameters) { UserName = userName; Password = password; ZoneName = zoneName; Params = parameters; }
	}

	public class JoinRoomRequest : IRequest
	{
		public readonly string RoomName;
		public JoinRoomRequest(string roomName) { RoomName = roomName; }
	}

	public class PublicMessageRequest : IRequest
	{
		public readonly string Message;
		public readonly ISFSObject Params;
		public readonly Room Room;
		public PublicMessageRequest(string message, ISFSObject parameters, Room room) { Message = message; Params = parameters; Room = room; }
	}

	public class ExtensionRequest : IRequest
	{
		public readonly string Command;
		public readonly ISFSObject Params;
		public readonly Room Room;
		public readonly bool UseUDP;
		public ExtensionRequest(string cmd, ISFSObject parameters) : this(cmd, parameters, null, false) { }
		public ExtensionRequest(string cmd, ISFSObject parameters, Room room) : this(cmd, parameters, room, false) { }
		public ExtensionRequest(string cmd, ISFSObject parameters, Room room, bool useUDP) { Command = cmd; Params = parameters; Room = room; UseUDP = useUDP; }
	}
}

namespace Sfs2X
{
	/// <summary>What a stand-in server offers the client.</summary>
	public interface IServerEndpoint
	{
		void Connect(SmartFox client);
		void Handle(SmartFox client, IRequest request);
		void Disconnect(SmartFox client);
	}

	public class SmartFox
	{
		/// <summary>The stand-in servers running in this process, by "host:port".</summary>
		public static readonly Dictionary<string, IServerEndpoint> Servers = new Dictionary<string, IServerEndpoint>();

		readonly Queue<BaseEvent> events = new Queue<BaseEvent>();
		readonly Dictionary<string, EventListenerDelegate> listeners = new Dictionary<string, EventListenerDelegate>();
		IServerEndpoint server;

		public SmartFox() { UserManager = new SFSUserManager(); }
		/// <summary>
		/// The debug flag is ignored in this stub, whereas the SmartFoxServer client turns on its
		/// debug logging with it.
		/// </summary>
		public SmartFox(bool debug) : this() { }

		public bool IsConnected { get { return server != null; } }
		public User MySelf { get; set; }
		public Room LastJoinedRoom { get; set; }
		public SFSUserManager UserManager { get; private set; }

		public void Connect(string host, int port)
		{
			IServerEndpoint found;
			lock (Servers) Servers.TryGetValue(host + ":" + port, out found);
			if (found == null) { Dispatch(SFSEvent.CONNECTION, "success", false, "errorMessage", "Connection refused: " + host + ":" + port); return; }
			server = found;
			server.Connect(this);
			Dispatch(SFSEvent.CONNECTION, "success", true);
		}

		public void Send(IRequest request) { if (server != null) server.Handle(this, request); }

		public void Disconnect()
		{
			if (server == null) return;
			IServerEndpoint s = server;
			server = null;
			s.Disconnect(this);
			Dispatch(SFSEvent.CONNECTION_LOST, "reason", "manual");
		}

		/// <summary>The server dropped the connection.</summary>
		public void ConnectionLost(string reason)
		{
			server = null;
			Dispatch(SFSEvent.CONNECTION_LOST, "reason", reason);
		}

		public void AddEventListener(string type, EventListenerDelegate listener)
		{
			EventListenerDelegate d;
			listeners.TryGetValue(type, out d);
			listeners[type] = d + listener;
		}
		public void RemoveEventListener(string type, EventListenerDelegate listener)
		{
			EventListenerDelegate d;
			if (listeners.TryGetValue(type, out d)) listeners[type] = d - listener;
		}

		/// <summary>Queues an event for the next ProcessEvents (thread-safe; the server calls it).</summary>
		public void Dispatch(string type, params object[] keysAndValues)
		{
			Hashtable p = new Hashtable();
			for (int i = 0; i + 1 < keysAndValues.Length; i += 2) p[keysAndValues[i]] = keysAndValues[i + 1];
			lock (events) events.Enqueue(new SFSEvent(type, p));
		}

		public void ProcessEvents()
		{
			while (true)
			{
				BaseEvent e;
				lock (events) { if (events.Count == 0) return; e = events.Dequeue(); }
				// The user manager knows the users of the room this client is in.
				if (e.Type == SFSEvent.USER_EXIT_ROOM) UserManager.users.Remove(((User)e.Params["user"]).Id);
				else if (e.Type == SFSEvent.USER_ENTER_ROOM) UserManager.users[((User)e.Params["user"]).Id] = (User)e.Params["user"];
				EventListenerDelegate d;
				if (listeners.TryGetValue(e.Type, out d) && d != null) d(e);
			}
		}
	}
}
