// Stand-in for the game's PHP web server: an HttpListener on this machine answering the paths the game asks for,
// from the shared GameState, in the plain-text formats the game parses.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace Server
{
	public class WebServer
	{
		public const string MainBundlePath = "/assetbundles/main.unity3d";
		const int BundleSize = 256 * 1024;
		readonly HttpListener listener = new HttpListener();

		/// <summary>When set, a bundle download breaks off after its first part.</summary>
		public bool DropDownloads { get; set; }

		/// <summary>Every path asked for, in order.</summary>
		public readonly List<string> Requests = new List<string>();

		public readonly GameState State;

		public WebServer(string url, GameState state)
		{
			State = state;
			listener.Prefixes.Add(url.TrimEnd('/') + "/");
		}

		public void Start()
		{
			listener.Start();
			new Thread(Serve) { IsBackground = true }.Start();
		}

		public void Stop() { listener.Close(); }

		void Serve()
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try { context = listener.GetContext(); } catch (Exception) { return; }
				ThreadPool.QueueUserWorkItem(_ => Answer(context));
			}
		}

		void Answer(HttpListenerContext context)
		{
			string path = context.Request.Url.AbsolutePath;
			lock (Requests) Requests.Add(path);
			HttpListenerResponse response = context.Response;
			try
			{
				if (path == MainBundlePath) { SendBundle(response); return; }
				string body = new StreamReader(context.Request.InputStream).ReadToEnd();
				Dictionary<string, string> form = body.Split('&').Where(f => f.Contains("=")).Select(f => f.Split('='))
					.GroupBy(f => WebUtility.UrlDecode(f[0])).ToDictionary(g => g.Key, g => WebUtility.UrlDecode(g.First()[1]));
				string reply;
				lock (State) reply = Reply(path, form);
				if (reply == null) { response.StatusCode = 404; response.Close(); return; }
				byte[] bytes = Encoding.UTF8.GetBytes(reply);
				response.ContentLength64 = bytes.Length;
				response.OutputStream.Write(bytes, 0, bytes.Length);
				response.Close();
			}
			catch (Exception) { response.Abort(); }
		}

		/// <summary>The main asset bundle: the list of its assets (MainBundle.txt), padded and sent in parts.</summary>
		void SendBundle(HttpListenerResponse response)
		{
			byte[] bundle = new byte[BundleSize];
			byte[] list = Encoding.UTF8.GetBytes(BundleList());
			Array.Copy(list, bundle, list.Length);
			int part = BundleSize / 8;
			response.ContentLength64 = BundleSize;
			Stream output = response.OutputStream;
			for (int sent = 0; sent < BundleSize; sent += part)
			{
				output.Write(bundle, sent, part);
				output.Flush();
				if (DropDownloads) { response.Abort(); return; }
			}
			response.Close();
		}
	
		/// <summary>The bundle's assets, a line each; a text asset's own lines (the game's src/Bundle) follow its line, each behind a tab.</summary>
		static string BundleList()
		{
			var lines = new List<string>();
			foreach (string line in Read("MainBundle.txt").Split('\n'))
			{
				lines.Add(line);
				string text = Read(line.Split(' ')[0] + ".txt");
				if (text != null) lines.AddRange(text.Split('\n').Select(l => "\t" + l));
			}
			return string.Join("\n", lines) + "\n";
		}
		static string Read(string resource)
		{
			Stream stream = typeof(WebServer).Assembly.GetManifestResourceStream(resource);
			if (stream == null) return null;
			using (StreamReader reader = new StreamReader(stream)) return reader.ReadToEnd();
		}

		static string Field(Dictionary<string, string> form, string name) { string v; return form.TryGetValue(name, out v) ? v : ""; }
		static int Number(Dictionary<string, string> form, string name) { int v; return int.TryParse(Field(form, name), out v) ? v : -1; }
		static string Lines(params object[] values) { return string.Join("\n", values); }
		static string Dash(string s) { return string.IsNullOrEmpty(s) ? "-" : s; }

		/// <summary>The answer to one path, or null for a path the server does not have.</summary>
		string Reply(string path, Dictionary<string, string> form)
		{
			Pilot me = State.Login(Field(form, "email"), Field(form, "passwd"), Field(form, "fbid"));
			switch (path)
			{
				case "/server/buyairplane.php": return Shop(me, () => State.Buy(me, "plane", Number(form, "idaviones")));
				case "/server/buytank.php": return Shop(me, () => State.Buy(me, "tank", Number(form, "idtanks")));
				case "/server/buycharacteristic.php": return Shop(me, () => State.Upgrade(me, "plane", Number(form, "idaviones"), Field(form, "characteristic")));
				case "/server/buytankcharacteristic.php": return Shop(me, () => State.Upgrade(me, "tank", Number(form, "idtanks"), Field(form, "characteristic")));
				case "/server/buypilotcharacteristic.php": return Shop(me, () => State.Upgrade(me, "pilot", Number(form, "idpilots"), Field(form, "characteristic")));
				case "/server/buyplanepaint.php": return Shop(me, () => State.BuyPaint(me, Number(form, "idaviones"), Number(form, "idpaint")));
				case "/server/pilotInfo.php": return PilotInfo(form.ContainsKey("iduser") ? State.Find(Number(form, "iduser")) : me, form.ContainsKey("iduser"));
				case "/server/changename.php": return ChangeName(me, Field(form, "newname").Trim());
				case "/management/chat/getStartChat.php": return StartChat(me);
				case "/management/chat/getChat.php": return GetChat(form);
				case "/management/chat/sendMessage.php":
					Pilot sender = State.Find(Number(form, "nickname"));
					if (sender == null || sender.Banned || Field(form, "message").Trim() == "") return "error";
					State.Say(sender, Number(form, "clanid") == -1 ? -1 : sender.ClanId, Field(form, "message"));
					return "ok";
				case "/management/chat/sendReport.php":
					State.Reports.Add(Field(form, "reportedUser") + "|" + Field(form, "whoReported") + "|" + Field(form, "reason") + "|" + Field(form, "chat"));
					return "ok";
				case "/server/pilotlist.php": return PilotList(me, Field(form, "search").Trim());
				case "/server/friendslist.php": return Friends(me, Field(form, "operation"), Number(form, "accepted"), Number(form, "friendid"));
				case "/server/joinsquadron.php": return Squadron(me, Field(form, "actiontype"), Number(form, "squadid"), State.Find(Number(form, form.ContainsKey("kickid") ? "kickid" : "saveid")), Number(form, "rankid"));
				case "/management/challenges/challengeone.php":
					State.Invitations.Add(Field(form, "fbid") + ":" + Field(form, "friendlist"));
					return "ok";
				case "/management/serverlist.php":
					return string.Join("\n", State.Servers.Select(r => Lines(r.Name, r.Ip, r.Percent, r.Status, r.Zone, r.WaitSeconds, r.Expires)));
				case "/server/updatepoints.php": return Points(me, Number(form, "months"), Number(form, "points"));
				case "/server/achievementlist.php":
					if (me == null) return "error";
					me.Achievements.Add(Field(form, "achievementof"));
					return "ok";
			}
			return null;
		}

		static string Shop(Pilot me, Func<string> buy)
		{
			string done = me == null ? null : buy();
			return done == null ? "error" : "ok," + done;
		}

		/// <summary>The own layout (14 lines, from the login) or another pilot's (16 lines, by iduser).</summary>
		string PilotInfo(Pilot p, bool other)
		{
			if (p == null) return "";
			if (!other) return Lines(State.Ranking(p), State.SquadronRanking(p), p.Name, p.RankName, p.RankId, p.Kills, p.Hangars, p.Deaths, p.Losses, p.Wins, p.ClanId, p.Savings, State.SquadronName(p), p.ClanRankId);
			return Lines(State.Ranking(p), State.SquadronRanking(p), p.LastSeenDays, p.Name, p.RankName, p.RankId, p.Kills, p.Hangars, p.Deaths, p.Losses, p.Wins, p.ClanId, "-", Dash(State.SquadronName(p)), p.ClanRankId, DateTime.UtcNow.ToString("yyyy-MM-dd"));
		}

		string ChangeName(Pilot me, string name)
		{
			if (me == null) return Lines("error", "Not logged in");
			if (name == "") return Lines("error", "The name is empty");
			Pilot other = State.FindByName(name);
			if (other != null && other != me) return Lines("error", "That name is taken");
			me.Name = name;
			return Lines("ok", name);
		}

		/// <summary>12 lines: the user id ("0" without a login), the chat cursors (the last ten lines stay to be read),
		/// banned, chat enabled, two unused, rank, squadron id, savings, squadron name and the wait.</summary>
		string StartChat(Pilot me)
		{
			if (me == null) return Lines("0", "0", "0", "0", "0", "0", "0", "0", "-1", "0", "", "0");
			int from = Math.Max(0, State.Chat.Count - 10);
			return Lines(me.Id, from, from, me.Banned ? 1 : 0, 1, 0, 0, me.RankId, me.ClanId, me.Savings, State.SquadronName(me), 0);
		}

		/// <summary>The 7-line records after the cursors sent: world lines after upTo, the squadron's after clanUpTo
		/// (its app lines after clanStatusUpTo).</summary>
		string GetChat(Dictionary<string, string> form)
		{
			int upTo = Number(form, "upTo"), clan = Number(form, "clanid"), clanUpTo = Number(form, "clanUpTo"), clanStatusUpTo = Number(form, "clanStatusUpTo");
			var lines = State.Chat.Where(c => c.ClanId == -1 ? c.Id > upTo : c.ClanId == clan && c.Id > (c.Type == 1 ? clanStatusUpTo : clanUpTo));
			return string.Join("\n", lines.Select(c => Lines(c.Id, c.ClanId, c.UserId, c.Name, c.Text, (int)(DateTime.UtcNow - c.At).TotalSeconds, c.Type)));
		}

		string PilotList(Pilot me, string search)
		{
			var found = State.Pilots.Where(p => me != null && p.Name.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
			if (found.Count == 0) return "none";
			return string.Join("\n", found.Select(p => Lines(State.Ranking(p), p.LastSeenDays, State.SquadronRanking(p), p.Name, p.RankName, p.RankId, p.Kills, p.Hangars, p.Deaths, p.Losses, p.Wins, p.ClanId, Dash(State.SquadronName(p)), p.Id)));
		}

		/// <summary>Lists friends (accepted=1) or requests (0), or adds, accepts, rejects and removes one; after a change
		/// "ok" and the remaining rows of the list asked, the one just accepted left out.</summary>
		string Friends(Pilot me, string operation, int accepted, int friendId)
		{
			if (me == null) return "error";
			Pilot friend = State.Find(friendId);
			if (operation == "add")
			{
				if (friend == null || friend == me) return "error";
				if (me.Friends.Contains(friendId) || friend.Requests.Contains(me.Id) || me.Requests.Contains(friendId)) return "already";
				if (me.Friends.Count >= GameState.MaxFriends) return "full";
				friend.Requests.Add(me.Id);
				return "ok";
			}
			if (operation == "accept")
			{
				if (!me.Requests.Remove(friendId) || friend == null) return "error";
				if (me.Friends.Count >= GameState.MaxFriends) { me.Requests.Add(friendId); return "full"; }
				me.Friends.Add(friendId);
				friend.Friends.Add(me.Id);
			}
			else if (operation == "reject") { if (!me.Requests.Remove(friendId)) return "error"; }
			else if (operation == "remove")
			{
				if (!me.Friends.Remove(friendId)) return "error";
				if (friend != null) friend.Friends.Remove(me.Id);
			}
			var rows = (accepted == 1 ? me.Friends : me.Requests).Where(id => operation != "accept" || id != friendId).Select(State.Find).Where(p => p != null).ToList();
			if (rows.Count == 0) return Lines("ok", "none");
			return "ok\n" + string.Join("\n", rows.Select(p => Lines(accepted == 1 ? 1 : 0, p.Id, State.Ranking(p), p.Name, p.RankName, "-", p.ClanId, Dash(State.SquadronName(p)), "-", "-", "-", "-")));
		}

		/// <summary>An officer of the squadron (above Group Captain) kicks a lower member or sets a member's rank;
		/// handing over rank 4 makes the sender an Air Marshal.</summary>
		string Squadron(Pilot me, string action, int squadron, Pilot member, int rank)
		{
			if (me == null || member == null || me.ClanId != squadron || member.ClanId != squadron || me.ClanRankId <= 2) return "error";
			if (action == "kick")
			{
				if (member.ClanRankId >= me.ClanRankId) return "error";
				member.ClanId = -1;
				member.ClanRankId = 0;
				return "ok";
			}
			if (action != "rank" || rank < 0 || rank > 4 || (rank >= 3 && me.ClanRankId < 4)) return "error";
			member.ClanRankId = rank;
			if (rank == 4) me.ClanRankId = 3;
			return "ok";
		}

		/// <summary>A subscription (its months and points), or for months -1 and points -1234 a watched video and its reward.</summary>
		string Points(Pilot me, int months, int points)
		{
			if (me == null) return "error";
			if (months == -1 && points == -1234) { me.VideosWatched++; me.Savings += VideoReward; }
			else { me.SubscribedMonths += Math.Max(0, months); me.Savings += Math.Max(0, points); }
			return "ok";
		}

		public const int VideoReward = 200;
	}
}
