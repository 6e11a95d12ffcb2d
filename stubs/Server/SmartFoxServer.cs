// Stand-in for the game's SmartFoxServer and its extensions: an in-process server registered under a host
// and port. It logs in any non-empty name, keeps a lobby and game rooms with their user and room
// variables, sends public messages to the room, relays room extension requests to the room's other
// users with the sender's id added, and answers "ping" with "pong". What the real server decides by
// itself (teams, a mode's start, results...) the host or a test sends through this class's own calls.
using System.Collections.Generic;
using System.Linq;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using Sfs2X.Requests;

namespace Server
{
	public class SmartFoxServer : IServerEndpoint
	{
		public const string LobbyName = "The Lobby";
		readonly string address;
		readonly object sync = new object();
		readonly Dictionary<SmartFox, User> users = new Dictionary<SmartFox, User>();
		readonly List<Room> rooms = new List<Room>();
		readonly Dictionary<User, Room> joined = new Dictionary<User, Room>();
		int nextUserId = 1, nextRoomId = 1;

		/// <summary>Every zone-level request (no room), in order: the host answers them.</summary>
		public readonly List<KeyValuePair<User, ExtensionRequest>> ZoneRequests = new List<KeyValuePair<User, ExtensionRequest>>();

		public SmartFoxServer(string host, int port)
		{
			address = host + ":" + port;
			Lobby = CreateRoom(LobbyName, false);
		}

		public Room Lobby { get; private set; }

		public void Start() { lock (SmartFox.Servers) SmartFox.Servers[address] = this; }

		public void Stop()
		{
			lock (SmartFox.Servers) SmartFox.Servers.Remove(address);
			foreach (SmartFox client in users.Keys.ToList()) { Leave(client); client.ConnectionLost("Server stopped"); }
		}

		public User FindUser(string name) { lock (sync) return users.Values.FirstOrDefault(u => u.Name == name); }
		public Room FindRoom(string name) { lock (sync) return rooms.FirstOrDefault(r => r.Name == name); }

		public void Connect(SmartFox client) { }

		public void Disconnect(SmartFox client) { lock (sync) Leave(client); }

		public void Handle(SmartFox client, IRequest request)
		{
			lock (sync)
			{
				User me;
				users.TryGetValue(client, out me);
				if (request is LoginRequest) Login(client, (LoginRequest)request);
				else if (me == null) return;
				else if (request is JoinRoomRequest) { Room r = FindRoom(((JoinRoomRequest)request).RoomName); if (r != null) Join(me, r); }
				else if (request is PublicMessageRequest) PublicMessage(me, (PublicMessageRequest)request);
				else if (request is ExtensionRequest) Extension(me, (ExtensionRequest)request);
			}
		}

		void Login(SmartFox client, LoginRequest login)
		{
			if (string.IsNullOrEmpty(login.UserName)) { client.Dispatch(SFSEvent.LOGIN_ERROR, "errorMessage", "Empty name"); return; }
			User user = new User(nextUserId++, login.UserName);
			users[client] = user;
			client.MySelf = user;
			client.UserManager.users[user.Id] = user;
			client.Dispatch(SFSEvent.LOGIN, "success", true, "user", user, "data", new SFSObject());
		}

		void PublicMessage(User sender, PublicMessageRequest message)
		{
			Room room;
			if (!joined.TryGetValue(sender, out room)) return;
			foreach (User u in room.users) ClientOf(u).Dispatch(SFSEvent.PUBLIC_MESSAGE, "message", message.Message, "sender", sender, "data", message.Params, "room", room);
		}

		void Extension(User sender, ExtensionRequest request)
		{
			if (request.Command == "ping")
			{
				SFSObject pong = new SFSObject();
				pong.PutLong("t", request.Params.GetLong("t"));
				Send(sender, "pong", pong);
				return;
			}
			if (request.Room == null) { ZoneRequests.Add(new KeyValuePair<User, ExtensionRequest>(sender, request)); return; }
			SFSObject relayed = ((SFSObject)request.Params).Copy();
			relayed.PutInt("id", sender.Id);
			foreach (User u in request.Room.users.Where(u => u != sender)) Send(u, request.Command, relayed);
		}

		SmartFox ClientOf(User user) { return users.First(p => p.Value == user).Key; }

		void Leave(SmartFox client)
		{
			User me;
			if (!users.TryGetValue(client, out me)) return;
			Room room;
			if (joined.TryGetValue(me, out room))
			{
				room.users.Remove(me);
				foreach (User u in room.users) ClientOf(u).Dispatch(SFSEvent.USER_EXIT_ROOM, "user", me, "room", room);
			}
			joined.Remove(me);
			users.Remove(client);
		}

		// The server's own calls, for the host or a test.

		public Room CreateRoom(string name, bool isGame)
		{
			lock (sync)
			{
				Room room = new Room(nextRoomId++, name, isGame);
				rooms.Add(room);
				return room;
			}
		}

		/// <summary>Moves the user into the room: ROOM_JOIN for him, USER_ENTER_ROOM for those there.</summary>
		public void Join(User user, Room room)
		{
			lock (sync)
			{
				SmartFox client = ClientOf(user);
				Room old;
				if (joined.TryGetValue(user, out old))
				{
					old.users.Remove(user);
					foreach (User u in old.users) ClientOf(u).Dispatch(SFSEvent.USER_EXIT_ROOM, "user", user, "room", old);
				}
				foreach (User u in room.users)
				{
					client.UserManager.users[u.Id] = u;
					ClientOf(u).UserManager.users[user.Id] = user;
					ClientOf(u).Dispatch(SFSEvent.USER_ENTER_ROOM, "user", user, "room", room);
				}
				room.users.Add(user);
				joined[user] = room;
				client.LastJoinedRoom = room;
				client.Dispatch(SFSEvent.ROOM_JOIN, "room", room);
			}
		}

		public void SetRoomVariable(Room room, string name, object value)
		{
			lock (sync)
			{
				room.variables[name] = new SFSRoomVariable(name, value);
				foreach (User u in room.users) ClientOf(u).Dispatch(SFSEvent.ROOM_VARIABLES_UPDATE, "room", room, "changedVars", new List<string> { name });
			}
		}

		public void SetUserVariable(User user, string name, object value)
		{
			lock (sync)
			{
				user.variables[name] = new SFSUserVariable(name, value);
				Room room;
				IEnumerable<User> told = joined.TryGetValue(user, out room) ? room.users : new List<User> { user };
				foreach (User u in told) ClientOf(u).Dispatch(SFSEvent.USER_VARIABLES_UPDATE, "user", user, "changedVars", new List<string> { name });
			}
		}

		public void Send(User user, string cmd, ISFSObject parameters)
		{
			lock (sync) ClientOf(user).Dispatch(SFSEvent.EXTENSION_RESPONSE, "cmd", cmd, "params", parameters);
		}

		public void SendToRoom(Room room, string cmd, ISFSObject parameters)
		{
			lock (sync) foreach (User u in room.users) Send(u, cmd, parameters);
		}

		public void AdminMessage(User user, string message)
		{
			lock (sync) ClientOf(user).Dispatch(SFSEvent.ADMIN_MESSAGE, "message", message);
		}
	}
}
