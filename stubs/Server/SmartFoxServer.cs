// Stand-in for the game's SmartFoxServer and its extensions: an in-process server registered under a host
// and port. It logs in the pilots of the shared GameState (a registering login creates one), keeps a lobby
// and game rooms with their user and room variables, sends public messages to the room, answers the zone's
// "team" (the catalogue) and "airplane" (joins a game room), and runs the room commands: targeted hits,
// kills, hangars, roads, flags, carrier capture and sinking, the results they decide, and relays the rest
// with the sender's id added. What the real server decides by its clock or its own rules (a timed end,
// quit, server moves, messages, registrations...) the host or a test sends through this class's own calls.
using System;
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
		readonly Dictionary<User, Pilot> accounts = new Dictionary<User, Pilot>();
		readonly Dictionary<Room, Dictionary<string, int>> flagScores = new Dictionary<Room, Dictionary<string, int>>();
		readonly HashSet<Room> decided = new HashSet<Room>();
		int nextUserId = 1, nextRoomId = 1;
		string nextLoginAnswer;

		public readonly GameState State;
		/// <summary>How many users may be logged in; past it a login gets "FULL".</summary>
		public int Capacity = int.MaxValue;
		/// <summary>Sent in each "team" reply: ms since the match began.</summary>
		public int GameBegins;
		public int FlagScoreToWin = 3;
		/// <summary>The mode variables a game room this server creates starts with; the host chooses them.</summary>
		public readonly Dictionary<string, object> RoomSettings = new Dictionary<string, object>
		{
			{ "dogfightBegins", -1 }, { "carrierBegins", -1 }, { "bombCarriersBegins", -1 }, { "zepBegins", -1 }, { "flagBegins", -1 },
			{ "tankEnabled", 0 }, { "walkEnabled", 0 }, { "weather", "Sun" }
		};

		public SmartFoxServer(string host, int port, GameState state)
		{
			address = host + ":" + port;
			State = state;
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

		/// <summary>A known pilot with his password (or social id), or a new one when registering; else LOGIN_ERROR.</summary>
		void Login(SmartFox client, LoginRequest login)
		{
			string error = LoginError(login);
			if (error != null) { client.Dispatch(SFSEvent.LOGIN_ERROR, "errorMessage", error); return; }
			Pilot pilot = State.FindByName(login.UserName);
			if (login.Params.ContainsKey("registering") && login.Params.GetBool("registering"))
				lock (State) pilot = State.Register(login.UserName, Data(login, "email"), login.Password, Data(login, "fbid"));
			User user = new User(nextUserId++, pilot.Name);
			users[client] = user;
			accounts[user] = pilot;
			user.variables["rankid"] = new SFSUserVariable("rankid", pilot.RankId);
			user.variables["clanid"] = new SFSUserVariable("clanid", pilot.ClanId);
			user.variables["clan"] = new SFSUserVariable("clan", State.SquadronName(pilot));
			// The own progress the level bar shows: experience toward the next rank, savings, send rate.
			user.variables["currentPoints"] = new SFSUserVariable("currentPoints", pilot.Kills);
			user.variables["requiredPoints"] = new SFSUserVariable("requiredPoints", (pilot.RankId + 1) * 50);
			user.variables["savings"] = new SFSUserVariable("savings", pilot.Savings);
			user.variables["speed"] = new SFSUserVariable("speed", false);
			client.MySelf = user;
			client.UserManager.users[user.Id] = user;
			client.Dispatch(SFSEvent.LOGIN, "success", true, "user", user, "data", new SFSObject());
		}
		static string Data(LoginRequest login, string key) { return login.Params.ContainsKey(key) ? login.Params.GetUtfString(key) : ""; }
		string LoginError(LoginRequest login)
		{
			if (string.IsNullOrEmpty(login.UserName)) return "Empty name";
			string code = nextLoginAnswer;
			nextLoginAnswer = null;
			if (code != null) return code;
			if (users.Count >= Capacity) return "FULL";
			Pilot pilot = State.FindByName(login.UserName);
			if (login.Params.ContainsKey("registering") && login.Params.GetBool("registering"))
				return pilot == null ? null : "The name " + login.UserName + " is taken";
			if (pilot == null) return "NF";
			string fbId = Data(login, "fbid");
			if (pilot.Password != login.Password && (fbId == "" || fbId != pilot.FbId)) return "Wrong password";
			if (accounts.ContainsValue(pilot)) return login.UserName + " is already logged in";
			return null;
		}

		void PublicMessage(User sender, PublicMessageRequest message)
		{
			Room room;
			if (!joined.TryGetValue(sender, out room)) return;
			foreach (User u in room.users) ClientOf(u).Dispatch(SFSEvent.PUBLIC_MESSAGE, "message", message.Message, "sender", sender, "data", message.Params, "room", room);
		}

		void Extension(User sender, ExtensionRequest request)
		{
			ISFSObject data = request.Params;
			SFSObject reply = new SFSObject();
			switch (request.Command)
			{
				case "ping":
					reply.PutLong("t", data.GetLong("t"));
					Send(sender, "pong", reply);
					return;
				case "team": Team(sender, data.GetUtfString("o")); return;
				case "airplane": Airplane(sender, data.GetUtfString("o"), data.GetUtfString("t")); return;
			}
			Room room = request.Room;
			if (room == null || !room.users.Contains(sender)) return;
			SFSObject relayed = ((SFSObject)data).Copy();
			relayed.PutInt("id", sender.Id);
			string side = Side(sender);
			switch (request.Command)
			{
				case "ef":
					User target = room.users.FirstOrDefault(u => u.Id == data.GetInt("n"));
					if (target != null) Send(target, "ef", relayed);
					return;
				case "ind": SetUserVariable(sender, "internalid", data.GetInt("id")); return;
				case "e": case "pe": case "te":
					User killer = room.users.FirstOrDefault(u => u.Id == data.GetInt("n"));
					if (killer != null && killer != sender)
					{
						Pilot account = accounts[killer];
						lock (State) account.Kills++;
						SetUserVariable(killer, "kills", (killer.GetVariable("kills") == null ? 0 : killer.GetVariable("kills").GetIntValue()) + 1);
					}
					break;
				case "eo":
					string hangar = data.GetUtfString("n");
					if (room.GetVariable(hangar) != null && room.GetVariable(hangar).GetStringValue() == "0") return;
					SetRoomVariable(room, hangar, "0");
					relayed.PutInt("id", data.GetInt("who"));
					SendToRoom(room, "eo", relayed);
					return;
				case "rd": SetRoomVariable(room, data.GetUtfString("n"), data.GetBool("d")); return;
				case "land":
					string carrier = "carrier" + data.GetInt("p");
					double percent = room.GetVariable(carrier) == null ? 50 : room.GetVariable(carrier).GetDoubleValue();
					percent = Math.Max(0, Math.Min(100, percent + (side == "a" ? CaptureStep : -CaptureStep)));
					SetRoomVariable(room, carrier, percent);
					if (percent == 100 || percent == 0) Decide(room, side);
					return;
				case "ec":
					string life = "carrierLife" + data.GetInt("p");
					if (room.GetVariable(life) != null) SetRoomVariable(room, life, Math.Max(0, room.GetVariable(life).GetDoubleValue() - 1));
					reply.PutInt("who", data.GetInt("who"));
					reply.PutInt("p", data.GetInt("p"));
					SendToRoom(room, "ec", reply);
					return;
				case "cdown":
					// The side whose carrier still floats wins: carrier 0 is side a's.
					for (int p = 0; p < 2; p++)
						if (room.GetVariable("carrierLife" + p) != null && room.GetVariable("carrierLife" + p).GetDoubleValue() <= 0) Decide(room, p == 0 ? "b" : "a");
					return;
				case "zdown":
					// The zeppelin is down: its attackers, side b, win.
					Decide(room, "b");
					return;
				case "fpu": case "fd": case "fc": case "fr": case "fp":
					Flag(room, sender, request.Command, data, relayed);
					return;
			}
			foreach (User u in room.users.Where(u => u != sender)) Send(u, request.Command, relayed);
		}

		public const double CaptureStep = 5;

		string Side(User user) { UserVariable v = user.GetVariable("type"); return v == null ? "" : v.GetStringValue(); }

		/// <summary>Flag commands go to the others with the carrier "u"; the room keeps who holds each flag and where it lies.</summary>
		void Flag(Room room, User sender, string cmd, ISFSObject data, SFSObject relayed)
		{
			string flag = data.GetBool("f") ? "f" : "e";
			relayed.PutInt("u", sender.Id);
			SetRoomVariable(room, "fu" + flag, cmd == "fpu" ? sender.Id : -1);
			if (cmd == "fd" || cmd == "fp" || cmd == "fr" || cmd == "fc")
				foreach (string key in new[] { "x", "y", "z", "rx", "ry", "rz", "rw" })
					SetRoomVariable(room, "f" + key + flag, cmd == "fd" || cmd == "fp" ? (double)data.GetFloat(key) : 0d);
			foreach (User u in room.users.Where(u => u != sender)) Send(u, cmd, relayed);
			if (cmd != "fc") return;
			Dictionary<string, int> scores;
			if (!flagScores.TryGetValue(room, out scores)) flagScores[room] = scores = new Dictionary<string, int>();
			string side = Side(sender);
			scores[side] = (scores.ContainsKey(side) ? scores[side] : 0) + 1;
			if (scores[side] >= FlagScoreToWin) Decide(room, side);
		}

		/// <summary>The match's result, once: "game" with the winning side to everyone in the room.</summary>
		void Decide(Room room, string winner)
		{
			if (!decided.Add(room)) return;
			SFSObject game = new SFSObject();
			game.PutUtfString("game", winner);
			SendToRoom(room, "game", game);
		}

		/// <summary>The side chosen, the date, the pilot's savings and missions, and the whole catalogue with what he owns.</summary>
		void Team(User user, string side)
		{
			SetUserVariable(user, "type", side);
			Pilot p = accounts[user];
			SFSObject team = new SFSObject();
			team.PutInt("gameBegins", GameBegins);
			team.PutUtfString("gameDate", DateTime.Now.ToString("yyyyMMdd HH:mm"));
			team.PutUtfString("type", side);
			lock (State)
			{
				team.PutInt("savings", p.Savings);
				team.PutInt("maxMission", p.MaxMission);
				Catalogue(team, p, "plane", State.Planes, "planes", "prices", "bought", "minrank", "characteristic", "idaviones");
				Catalogue(team, p, "tank", State.Tanks, "tanks", "tankprices", "tankbought", "tankminrank", "tankcharacteristic", "idtanks");
				team.PutIntArray("pilots", State.PilotItems.Select(i => i.Id).ToArray());
				team.PutSFSArray("pilotcharacteristic", Records(p, "pilot", State.PilotItems, "idpilots"));
				SFSArray paints = new SFSArray();
				foreach (Paint paint in State.Paints)
				{
					SFSObject r = new SFSObject();
					r.PutInt("idavion", paint.Plane);
					r.PutInt("idpaint", paint.Id);
					r.PutUtfString("name", paint.Name);
					r.PutInt("price", paint.Price);
					r.PutBool("bought", p.Paints.Contains(paint.Id));
					r.PutInt("minrank", paint.MinRank);
					paints.AddSFSObject(r);
				}
				team.PutSFSArray("airplanepaints", paints);
			}
			Send(user, "team", team);
		}

		void Catalogue(SFSObject team, Pilot p, string kind, List<Item> items, string ids, string prices, string bought, string minRank, string records, string idKey)
		{
			team.PutIntArray(ids, items.Select(i => i.Id).ToArray());
			team.PutIntArray(prices, items.Select(i => i.Price).ToArray());
			team.PutIntArray(bought, items.Select(i => State.Owns(p, kind, i.Id) ? 1 : -1).ToArray());
			team.PutIntArray(minRank, items.Select(i => i.MinRank).ToArray());
			team.PutSFSArray(records, Records(p, kind, items, idKey));
		}

		SFSArray Records(Pilot p, string kind, List<Item> items, string idKey)
		{
			SFSArray records = new SFSArray();
			foreach (Item item in items)
			{
				SFSObject r = new SFSObject();
				r.PutInt(idKey, item.Id);
				r.PutInt("minRankId", item.MinRank);
				r.PutInt("price", item.Price);
				foreach (string stat in item.Stats.Keys)
				{
					r.PutInt(stat, State.Stat(p, kind, item, stat));
					r.PutInt("max" + stat, item.Max[stat]);
				}
				records.AddSFSObject(r);
			}
			return records;
		}

		/// <summary>The chosen plane and paint become the user's variables, and he joins this server's game room.</summary>
		void Airplane(User user, string plane, string paint)
		{
			Pilot p = accounts[user];
			if (user.GetVariable("type") == null) SetUserVariable(user, "type", "a");
			SetUserVariable(user, "rankid", p.RankId);
			SetUserVariable(user, "plane", plane);
			SetUserVariable(user, "planetexture", paint);
			SetUserVariable(user, "clanid", p.ClanId);
			SetUserVariable(user, "clan", State.SquadronName(p));
			SetUserVariable(user, "kills", p.Kills);
			Room game = rooms.FirstOrDefault(r => r.IsGame);
			if (game == null)
			{
				game = CreateRoom("Dogfight", true);
				foreach (var setting in RoomSettings) game.variables[setting.Key] = new SFSRoomVariable(setting.Key, setting.Value);
			}
			Join(user, game);
		}

		SmartFox ClientOf(User user) { return users.FirstOrDefault(p => p.Value == user).Key; }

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
			accounts.Remove(me);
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

		public void RemoveRoom(Room room) { lock (sync) rooms.Remove(room); }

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
				foreach (SmartFox client in told.Select(ClientOf).Where(c => c != null)) client.Dispatch(SFSEvent.USER_VARIABLES_UPDATE, "user", user, "changedVars", new List<string> { name });
			}
		}

		/// <summary>Sends to the user; to one who has left, nothing.</summary>
		public void Send(User user, string cmd, ISFSObject parameters)
		{
			lock (sync) { SmartFox client = ClientOf(user); if (client != null) client.Dispatch(SFSEvent.EXTENSION_RESPONSE, "cmd", cmd, "params", parameters); }
		}

		/// <summary>The real server's own answer (SERVER ip, PR, ACTIVATE, REG, RESTORE, UP...) to the next login.</summary>
		public void AnswerNextLogin(string code) { lock (sync) nextLoginAnswer = code; }

		public void SendToRoom(Room room, string cmd, ISFSObject parameters)
		{
			lock (sync) foreach (User u in room.users) Send(u, cmd, parameters);
		}

		public void AdminMessage(User user, string message)
		{
			lock (sync) { SmartFox client = ClientOf(user); if (client != null) client.Dispatch(SFSEvent.ADMIN_MESSAGE, "message", message); }
		}
	}
}
