// Stand-in for the game servers' database: the pilots, their squadron, friendships, chat, the server list and
// the shop, kept in memory. The web and SmartFox stand-ins both read and change one GameState.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Server
{
	/// <summary>A plane, tank or pilot of the shop: its price, the rank it needs and its stats with their maxima.</summary>
	public class Item
	{
		public int Id, Price, MinRank;
		public readonly Dictionary<string, int> Stats = new Dictionary<string, int>(), Max = new Dictionary<string, int>();
		public Item(int id, int price, int minRank, params object[] statBaseMax)
		{
			Id = id; Price = price; MinRank = minRank;
			for (int i = 0; i + 2 < statBaseMax.Length; i += 3) { Stats[(string)statBaseMax[i]] = (int)statBaseMax[i + 1]; Max[(string)statBaseMax[i]] = (int)statBaseMax[i + 2]; }
		}
	}

	public class Paint { public int Plane, Id, Price, MinRank; public string Name; }

	public class Pilot
	{
		public int Id, RankId, Kills, Hangars, Deaths, Losses, Wins, Savings, LastSeenDays, ClanId = -1, ClanRankId, MaxMission = 1, SubscribedMonths, VideosWatched;
		public string Email = "", Password = "", FbId = "", Name, RankName = "Aspirant";
		public bool Banned;
		public readonly HashSet<int> Planes = new HashSet<int>(), Tanks = new HashSet<int>(), Friends = new HashSet<int>(), Requests = new HashSet<int>();
		/// <summary>Owned paints by their id: a bought paint is owned on every plane, as the hangar shows it.</summary>
		public readonly HashSet<int> Paints = new HashSet<int>();
		/// <summary>Raised stats as "kind/id/stat" (kind: plane, tank, pilot).</summary>
		public readonly Dictionary<string, int> Upgrades = new Dictionary<string, int>();
		public readonly List<string> Achievements = new List<string>();
	}

	public class ChatLine { public int Id, ClanId, UserId, Type; public string Name, Text; public DateTime At; }

	public class ServerRow { public string Name, Ip; public int Percent, Status, Zone, WaitSeconds, Expires; }

	public class GameState
	{
		public const int MaxFriends = 20;
		public readonly List<Pilot> Pilots = new List<Pilot>();
		public readonly Dictionary<int, string> Squadrons = new Dictionary<int, string>();
		public readonly List<ChatLine> Chat = new List<ChatLine>();
		public readonly List<string> Reports = new List<string>(), Invitations = new List<string>();
		public readonly List<ServerRow> Servers = new List<ServerRow>();
		public readonly List<Item> Planes = new List<Item>(), Tanks = new List<Item>(), PilotItems = new List<Item>();
		public readonly List<Paint> Paints = new List<Paint>();

		/// <summary>A few pilots (one squadron, friends and a request), chat lines, three servers and the shop.</summary>
		public GameState()
		{
			Squadrons[1] = "Camel Flight";
			Pilot biggles = Add("Biggles", "biggles@example.com", "camel", "", 5, "Sergeant", 42, 5000, 1, 4);
			Pilot ginger = Add("Ginger", "ginger@example.com", "pup", "1002", 3, "Leading Aircraftman", 12, 800, 1, 2);
			Add("Algy", "algy@example.com", "snipe", "", 12, "Wing Commander", 130, 20000, 1, 1);
			Pilot red = Add("Richthofen", "red@example.com", "triplane", "1004", 18, "Marshal of the Air Force", 80, 9000, -1, 0);
			biggles.Friends.Add(ginger.Id); ginger.Friends.Add(biggles.Id);
			biggles.Requests.Add(red.Id);
			Say(biggles, -1, "Anyone up for a dogfight?");
			Say(red, -1, "The red planes are waiting.");
			Say(ginger, 1, "Camel Flight meets at dawn.");
			Servers.Add(new ServerRow { Name = "Open skies", Ip = "127.0.0.1", Percent = 90, Status = 1, Zone = 0, Expires = -1 });
			Servers.Add(new ServerRow { Name = "Western Front", Ip = "127.0.0.1", Percent = 15, Status = 1, Zone = 1, Expires = 30 });
			Servers.Add(new ServerRow { Name = "Channel", Ip = "127.0.0.1", Percent = 35, Status = 1, Zone = 2, Expires = 30 });
			int[] friendly = { 0, 7, 3, 4, 8, 10, 41 }, enemy = { 2, 1, 6, 5, 9, 11, 46 };
			for (int i = 0; i < friendly.Length; i++)
				foreach (int id in new[] { friendly[i], enemy[i] })
				{
					Planes.Add(new Item(id, 1500 * i, i < 6 ? 2 * i : 20, "speed", 110 + 5 * i, 150, "man", 1, 3, "arm", 450, 650, "bomb", 1, 4, "fuel", 1, 3));
					Paints.Add(new Paint { Plane = id, Id = 0, Name = "Standard" });
					Paints.Add(new Paint { Plane = id, Id = 1, Name = "Camouflage", Price = 500, MinRank = 3 });
					Paints.Add(new Paint { Plane = id, Id = 2, Name = "Ace", Price = 2000, MinRank = 15 });
				}
			foreach (int id in new[] { 1, 2 })
				Tanks.Add(new Item(id, 3000, 2, "speed", 10, 16, "man", 30, 60, "damage", 5, 11, "distance", 200, 320, "reload", 1, 4, "fuel", 1, 3));
			PilotItems.Add(new Item(1, 1000, 0, "parachute", 0, 1, "weapon", 0, 3, "arm", 0, 3));
			foreach (Pilot p in Pilots) Own(p, p == red ? 2 : 0);
		}

		Pilot Add(string name, string email, string password, string fbId, int rankId, string rankName, int kills, int savings, int clanId, int clanRankId)
		{
			Pilot p = new Pilot { Id = Pilots.Count + 1, Name = name, Email = email, Password = password, FbId = fbId, RankId = rankId, RankName = rankName, Kills = kills, Savings = savings, ClanId = clanId, ClanRankId = clanRankId, Deaths = kills / 3, Wins = kills / 5, Hangars = kills / 10 };
			Pilots.Add(p);
			return p;
		}

		/// <summary>A plane and its standard paint become the pilot's.</summary>
		public void Own(Pilot p, int plane)
		{
			p.Planes.Add(plane);
			p.Paints.Add(0);
		}

		/// <summary>A new account, as a registration makes it: a starter plane of each side.</summary>
		public Pilot Register(string name, string email, string password, string fbId)
		{
			Pilot p = Add(name, email, password, fbId, 0, "Aspirant", 0, 1000, -1, 0);
			Own(p, 0);
			Own(p, 2);
			return p;
		}

		public ChatLine Say(Pilot p, int clanId, string text)
		{
			ChatLine line = new ChatLine { Id = Chat.Count + 1, ClanId = clanId, UserId = p.Id, Name = p.Name, Text = text, At = DateTime.UtcNow };
			Chat.Add(line);
			return line;
		}

		public Pilot Find(int id) { return Pilots.FirstOrDefault(p => p.Id == id); }
		public Pilot FindByName(string name) { return Pilots.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)); }

		/// <summary>The pilot the login fields name: a known social id, or the e-mail with its password.</summary>
		public Pilot Login(string email, string password, string fbId)
		{
			if (!string.IsNullOrEmpty(fbId)) return Pilots.FirstOrDefault(p => p.FbId == fbId);
			return Pilots.FirstOrDefault(p => !string.IsNullOrEmpty(email) && p.Email == email && p.Password == password);
		}

		/// <summary>1 for the pilot with most kills.</summary>
		public int Ranking(Pilot p) { return Pilots.Count(o => o.Kills > p.Kills) + 1; }
		public int SquadronRanking(Pilot p) { return p.ClanId == -1 ? 0 : Squadrons.Keys.OrderBy(k => -Pilots.Where(o => o.ClanId == k).Sum(o => o.Kills)).ToList().IndexOf(p.ClanId) + 1; }
		public string SquadronName(Pilot p) { string n; return Squadrons.TryGetValue(p.ClanId, out n) ? n : ""; }

		public List<Item> Catalogue(string kind) { return kind == "plane" ? Planes : kind == "tank" ? Tanks : PilotItems; }
		public int Stat(Pilot p, string kind, Item item, string stat)
		{
			int v;
			return p.Upgrades.TryGetValue(kind + "/" + item.Id + "/" + stat, out v) ? v : item.Stats[stat];
		}
		public bool Owns(Pilot p, string kind, int id) { return kind == "plane" ? p.Planes.Contains(id) : kind == "tank" ? p.Tanks.Contains(id) : true; }

		/// <summary>Buys a plane or tank: refused (null) when owned, above the rank, short of savings, or a tank without a parachute.</summary>
		public string Buy(Pilot p, string kind, int id)
		{
			Item item = Catalogue(kind).FirstOrDefault(i => i.Id == id);
			if (item == null || Owns(p, kind, id) || item.MinRank > p.RankId || item.Price > p.Savings) return null;
			if (kind == "tank" && Stat(p, "pilot", PilotItems[0], "parachute") <= 0) return null;
			p.Savings -= item.Price;
			if (kind == "plane") Own(p, id); else p.Tanks.Add(id);
			return id + "," + p.Savings;
		}

		/// <summary>Raises a stat one step (a third of its range): half the item's price, 1000 for the pilot; refused
		/// when the item is not owned, the stat unknown or at its maximum, or the savings short.</summary>
		public string Upgrade(Pilot p, string kind, int id, string stat)
		{
			Item item = Catalogue(kind).FirstOrDefault(i => i.Id == id);
			if (item == null || !Owns(p, kind, id) || !item.Stats.ContainsKey(stat)) return null;
			int value = Stat(p, kind, item, stat), max = item.Max[stat], cost = kind == "pilot" ? 1000 : item.Price / 2;
			if (value >= max || cost > p.Savings) return null;
			value = Math.Min(max, value + Math.Max(1, (max - item.Stats[stat]) / 3));
			p.Upgrades[kind + "/" + id + "/" + stat] = value;
			p.Savings -= cost;
			return id + "," + stat + "," + value + "," + p.Savings;
		}

		public string BuyPaint(Pilot p, int plane, int paintId)
		{
			Paint paint = Paints.FirstOrDefault(x => x.Plane == plane && x.Id == paintId);
			if (paint == null || !p.Planes.Contains(plane) || p.Paints.Contains(paintId) || paint.MinRank > p.RankId || paint.Price > p.Savings) return null;
			p.Savings -= paint.Price;
			p.Paints.Add(paintId);
			return paintId + "," + plane + "," + p.Savings;
		}
	}
}
