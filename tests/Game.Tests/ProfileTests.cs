/*
 * Checks the profile, chat, pilot search, squadron management and friend panels against the
 * fixture's server state and its web server. Each test registers its own pilot through LogIn with
 * fixed rank, kills and squadron, puts that pilot's name and credentials on
 * SmartFoxManager.Instance, and then opens a panel with Open. Requests counts how often the client
 * hit a web path, which is how the tests check that a call went once or not at all. Rows, Pilots
 * and Friends turn a scroll list's items into their texts or components, and waits on a condition
 * that never holds only let time pass so a pending reply can land.
 */
using System.Linq;
using Server;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class ProfileTests : GameTest
	{
		public ProfileTests(GameFixture fixture) : base(fixture) { }

		/// <summary>A pilot of this test's own in the squadron, logged in to the web server.</summary>
		Pilot LogIn(string name)
		{
			// The email is the name plus a fixed domain; rank 5 Sergeant, 1234 kills, squadron 1
			// and squadron rank 3 are what the profile test reads back, for example as "Sergeant
			// (5)" and "1,234".
			Pilot p = Fixture.State.Register(name, name + "@example.com", "pw", "");
			p.RankId = 5;
			p.RankName = "Sergeant";
			p.Kills = 1234;
			p.ClanId = 1;
			p.ClanRankId = 3;
			// The client identity goes on the shared SmartFoxManager before the menu scene is
			// built.
			SmartFoxManager.Instance.gamePlayer = name;
			SmartFoxManager.Instance.email = p.Email;
			SmartFoxManager.Instance.password = "pw";
			return p;
		}

		/// <summary>
		/// Shows the panel through the game manager, waits for it, and returns its component T; the
		/// test fails if the panel never shows.
		/// </summary>
		static T Open<T>(Menu menu, string panel) where T : Component
		{
			menu.game.DisplayPanelInMenu(panel);
			Assert.True(Scenes.Wait(() => menu.Showing(panel)));
			return Scenes.Panel(menu.Live, panel).GetComponent<T>();
		}

		static string[] Rows(UIScrollList list)
		{
			// Reads each item's ChatItem message in list order; an empty list gives an empty
			// array.
			return Enumerable.Range(0, list.Count).Select(i => list.GetItem(i).gameObject.GetComponent<ChatItem>().msg.Text).ToArray();
		}

		/// <summary>
		/// The request log is counted under its own lock, so counting does not overlap with a
		/// request being added.
		/// </summary>
		int Requests(string path) { lock (Fixture.Web.Requests) return Fixture.Web.Requests.Count(r => r == path); }

		[Fact]
		public void TheProfileShowsThePilotAndARenameIsKeptUnlessBlankOrTaken()
		{
			Pilot pilot = LogIn("Renamer");
			Menu menu = Scenes.MenuScene();
			ProfileEnter profile = Open<ProfileEnter>(menu, "ProfileEnter");
			// Kills are shown with a thousands separator; waiting on that label means the profile
			// has loaded.
			Assert.True(Scenes.Wait(() => profile.lbKills2.Text == "1,234", 3));
			Assert.Equal("Renamer", profile.lbName.Text);
			Assert.Equal("Sergeant (5)", profile.lbRankName.Text);
			Assert.Equal("$1,000", profile.lbSavings.Text);
			Assert.Equal("Camel Flight", profile.lbSquadronName.Text);

			profile.EditName();
			Assert.Equal("Renamer", profile.pilotName.Text);
			// Ginger is a taken name: one changename request goes out and the label keeps the old
			// name.
			profile.pilotName.Text = "Ginger";
			profile.SaveName();
			Assert.True(Scenes.Wait(() => Requests("/server/changename.php") == 1));
			// Half a second lets any late reply land before the label is checked.
			Scenes.Wait(() => false, 0.5f);
			Assert.Equal("Renamer", profile.lbName.Text);

			profile.EditName();
			// A blank name sends no request, so the count stays at 1.
			profile.pilotName.Text = "  ";
			profile.SaveName();
			Scenes.Wait(() => false, 0.5f);
			Assert.Equal(1, Requests("/server/changename.php"));

			profile.EditName();
			// A free name updates the label, the server's pilot and
			// SmartFoxManager.Instance.gamePlayer.
			profile.pilotName.Text = "Renamed";
			profile.SaveName();
			Assert.True(Scenes.Wait(() => profile.lbName.Text == "Renamed"));
			Assert.Equal("Renamed", pilot.Name);
			Assert.Equal("Renamed", SmartFoxManager.Instance.gamePlayer);
		}

		[Fact]
		public void TheMenuChatShowsAndPostsLinesAndAReportIsSent()
		{
			Pilot pilot = LogIn("Chatter");
			Menu menu = Scenes.MenuScene();
			ProfileEnter profile = Open<ProfileEnter>(menu, "ProfileEnter");
			// Both the general chat and the squadron chat fill from the fixture's messages.
			Assert.True(Scenes.Wait(() => Rows(profile.scrollList).Any(r => r.Contains("Anyone up for a dogfight?")), 3));
			Assert.Contains(Rows(profile.clanScrollList), r => r.Contains("Camel Flight meets at dawn."));

			// Lines keep coming, and a posted one comes back.
			Fixture.State.Say(Fixture.State.FindByName("Ginger"), -1, "Who is flying tonight?");
			// Up to six seconds are allowed for the chat poll to pick up the new line.
			Assert.True(Scenes.Wait(() => Rows(profile.scrollList).Any(r => r.Contains("Who is flying tonight?")), 6));
			profile.formMessage.Text = "Me!";
			profile.Send();
			// The sender's own line comes back prefixed with the sender's name.
			Assert.True(Scenes.Wait(() => Rows(profile.scrollList).Any(r => r.StartsWith("Chatter: Me!")), 3));
			int rows = profile.scrollList.Count;
			// An empty message adds no row, even after six seconds of polling.
			profile.formMessage.Text = "";
			profile.Send();
			Scenes.Wait(() => false, 6);
			Assert.Equal(rows, profile.scrollList.Count);

			// A row tapped twice shows its buttons once; its Report sends the report and lets go of the clicks.
			ChatItem row = Enumerable.Range(0, profile.scrollList.Count).Select(i => profile.scrollList.GetItem(i).gameObject.GetComponent<ChatItem>()).First(c => c.msg.Text.Contains("Who is flying"));
			Scenes.Tap(row.msg);
			Assert.True(row.rejectBt.gameObject.activeSelf);
			Scenes.Tap(row.rejectBt);
			// The report is recorded starting with the reported pilot's id, a '|', then the
			// reporter's id.
			Assert.True(Scenes.Wait(() => Fixture.State.Reports.Any(r => r.StartsWith(Fixture.State.FindByName("Ginger").Id + "|" + pilot.Id)), 3));
			Scenes.Wait(() => false, 2.1f);

			// Selected again, the row's Info opens the pilot's profile once.
			int profiles = Requests("/server/pilotInfo.php");
			Scenes.Tap(row.msg);
			Scenes.Tap(row.infoBt);
			Assert.True(menu.Showing("ProfileSearch"));
			Scenes.Wait(() => false, 1);
			Assert.Equal(profiles + 1, Requests("/server/pilotInfo.php"));
		}

		[Fact]
		public void ABannedPilotGetsNoChat()
		{
			LogIn("Banned").Banned = true;
			// Polls are counted before the scene is built; in three seconds a banned pilot must
			// make no getChat request and see none of the chat.
			int polls = Requests("/management/chat/getChat.php");
			Menu menu = Scenes.MenuScene();
			ProfileEnter profile = Open<ProfileEnter>(menu, "ProfileEnter");
			Scenes.Wait(() => false, 3);
			Assert.DoesNotContain(Rows(profile.scrollList), r => r.Contains("Anyone up for a dogfight?"));
			Assert.Equal(polls, Requests("/management/chat/getChat.php"));
		}

		/// <summary>
		/// Reads each row of the search list's ProfileInfoItem in list order.
		/// </summary>
		static ProfileInfoItem[] Pilots(ProfileSearch search)
		{
			return Enumerable.Range(0, search.clanScrollList.Count).Select(i => search.clanScrollList.GetItem(i).gameObject.GetComponent<ProfileInfoItem>()).ToArray();
		}

		[Fact]
		public void ThePilotSearchListsTheMatchesAndShowsAPilotsProfile()
		{
			LogIn("Searcher");
			Menu menu = Scenes.MenuScene();
			ProfileSearch search = Open<ProfileSearch>(menu, "ProfileSearch");
			Assert.True(Scenes.Wait(() => Pilots(search).Any(p => p.playerName.Text == "Richthofen"), 3));
			search.formMessage.Text = "ging";
			// Committing the field runs the search; "ging" must match Ginger alone.
			search.formMessage.Commit();
			Assert.True(Scenes.Wait(() => Pilots(search).Length == 1 && Pilots(search)[0].playerName.Text == "Ginger", 3));

			// Shown after a profile that had a squadron ranking, the row shows its own details and none of that.
			search.LoadPilotInfo(Fixture.State.FindByName("Biggles").Id.ToString());
			Assert.True(Scenes.Wait(() => search.lbName.Text == "Biggles", 3));
			Assert.Equal("1", search.lbSquadronRanking2.Text);
			Scenes.Tap(Pilots(search)[0].button);
			Assert.Equal("Ginger", search.lbName.Text);
			Assert.Equal("Camel Flight", search.lbSquadronName.Text);
			Assert.Equal("-", search.lbSquadronRanking2.Text);

			// Once her profile has come, the next search goes.
			Scenes.Wait(() => false, 1);
			search.formMessage.Text = "nobody here";
			search.formMessage.Commit();
			// A search with no match lists a single row reading None.
			Assert.True(Scenes.Wait(() => Pilots(search).Length == 1 && Pilots(search)[0].playerName.Text == "None", 3));
		}

		[Fact]
		public void AnOfficerSetsRanksAndKicksAndTheOwnerHandsOverTheSquadron()
		{
			Pilot owner = LogIn("Owner");
			// Clan rank 4 makes this pilot the squadron's owner; Member and Rookie join squadron 1
			// with no rank set.
			owner.ClanRankId = 4;
			Pilot member = Fixture.State.Register("Member", "member@example.com", "pw", "");
			member.ClanId = 1;
			Pilot rookie = Fixture.State.Register("Rookie", "rookie@example.com", "pw", "");
			rookie.ClanId = 1;
			Menu menu = Scenes.MenuScene();
			ProfileEnter profile = Open<ProfileEnter>(menu, "ProfileEnter");
			// The client must have read rank 4 from the profile before the search panel is used.
			Assert.True(Scenes.Wait(() => SmartFoxManager.Instance.myClanRankId == 4, 3));
			profile.PilotsPressed();
			ProfileSearch search = Scenes.Panel(menu.Live, "ProfileSearch").GetComponent<ProfileSearch>();
			Assert.True(Scenes.Wait(() => Pilots(search).Length > 1, 3));
			search.formMessage.Text = "Rookie";
			search.formMessage.Commit();
			Assert.True(Scenes.Wait(() => Pilots(search).Length == 1 && Pilots(search)[0].playerName.Text == "Rookie", 3));
			Scenes.Tap(Pilots(search)[0].button);
			// The owner outranks Rookie, so the Edit button shows.
			Assert.True(search.editButton.gameObject.activeSelf);

			// His squadron rank comes with his profile.
			Scenes.Wait(() => false, 1);
			search.Edit();
			Assert.True(search.kickButton.gameObject.activeSelf);
			// Choosing Wing Commander and saving sets Rookie's squadron rank to 1 on the server.
			search.rankWingCommander();
			search.SaveRank();
			Assert.True(Scenes.Wait(() => rookie.ClanRankId == 1, 3));
			// 0.6 seconds pass between squadron actions.
			Scenes.Wait(() => false, 0.6f);
			search.Kick();
			search.ConfirmedKick();
			// A kicked pilot's ClanId becomes -1.
			Assert.True(Scenes.Wait(() => rookie.ClanId == -1, 3));

			// The squadron goes to another member: its owner becomes an Air Marshal.
			Scenes.Wait(() => false, 0.6f);
			search.formMessage.Text = "Member";
			search.formMessage.Commit();
			Assert.True(Scenes.Wait(() => Pilots(search).Length == 1 && Pilots(search)[0].playerName.Text == "Member", 3));
			Scenes.Tap(Pilots(search)[0].button);
			Scenes.Wait(() => false, 1);
			search.Edit();
			// Offering Member the top rank opens the switch-owner panel; confirming makes Member
			// rank 4 and drops the old owner to 3 on both server and client.
			search.rankMoraf();
			search.SaveRank();
			Assert.True(search.switchOwnerPanel.activeSelf);
			search.SwitchSquadronOwner();
			Assert.True(Scenes.Wait(() => member.ClanRankId == 4, 3));
			Assert.Equal(3, owner.ClanRankId);
			Assert.Equal(3, SmartFoxManager.Instance.myClanRankId);

			// The new owner outranks the Air Marshal: nobody offers to kick him.
			Scenes.Tap(Pilots(search)[0].button);
			Scenes.Wait(() => false, 1);
			search.Edit();
			Assert.False(search.kickButton.gameObject.activeSelf);

			// Below Air Marshal the Edit button stays hidden for a plain member.
			SmartFoxManager.Instance.myClanRankId = 2;
			Scenes.Tap(Pilots(search)[0].button);
			Assert.False(search.editButton.gameObject.activeSelf);
		}

		/// <summary>
		/// Reads each row's FriendInfoItem in list order.
		/// </summary>
		static FriendInfoItem[] Friends(UIScrollList list)
		{
			return Enumerable.Range(0, list.Count).Select(i => list.GetItem(i).gameObject.GetComponent<FriendInfoItem>()).ToArray();
		}

		[Fact]
		public void FriendsAndRequestsAreAcceptedRejectedRemovedAndAsked()
		{
			Pilot me = LogIn("Friendly");
			Pilot old = Fixture.State.FindByName("Algy"), asking = Fixture.State.FindByName("Richthofen"), pest = Fixture.State.FindByName("Ginger");
			// Algy is a friend on both sides; Richthofen and Ginger have pending requests.
			me.Friends.Add(old.Id);
			old.Friends.Add(me.Id);
			me.Requests.Add(asking.Id);
			me.Requests.Add(pest.Id);
			Menu menu = Scenes.MenuScene();
			FriendList list = Open<FriendList>(menu, "FriendList");
			Assert.True(Scenes.Wait(() => Friends(list.requestsScrollList).Length == 2 && Friends(list.friendsScrollList).Any(f => f.pilotName == "Algy"), 3));

			list.RequestsTab();
			Scenes.Tap(Friends(list.requestsScrollList).First(f => f.pilotName == "Richthofen").button);
			// Each friend action goes through the alert's OK before its result is checked.
			list.AddOrAccept();
			list.alert.OkPressed();
			Assert.True(Scenes.Wait(() => Friends(list.friendsScrollList).Any(f => f.pilotName == "Richthofen"), 3));
			Assert.Contains(asking.Id, me.Friends);

			Scenes.Tap(Friends(list.requestsScrollList).First(f => f.pilotName == "Ginger").button);
			list.RemoveOrReject();
			list.alert.OkPressed();
			Assert.True(Scenes.Wait(() => !me.Requests.Contains(pest.Id), 3));
			Assert.True(Scenes.Wait(() => Friends(list.requestsScrollList).All(f => f.pilotName != "Ginger"), 3));

			list.FriendsTab();
			Scenes.Tap(Friends(list.friendsScrollList).First(f => f.pilotName == "Algy").button);
			// A friend's row hides the accept button.
			Assert.False(list.acceptBt.gameObject.activeSelf);
			list.RemoveOrReject();
			list.alert.OkPressed();
			Assert.True(Scenes.Wait(() => Friends(list.friendsScrollList).All(f => f.pilotName != "Algy"), 3));
			Assert.DoesNotContain(old.Id, me.Friends);

			// From the pilot search: a request is sent, and asking twice is refused.
			list.PilosPressed();
			ProfileSearch search = Scenes.Panel(menu.Live, "ProfileSearch").GetComponent<ProfileSearch>();
			Assert.True(Scenes.Wait(() => Pilots(search).Length > 1, 3));
			Scenes.Tap(Pilots(search).First(p => p.playerName.Text == "Biggles").button);
			search.AddFriend();
			search.alert.OkPressed();
			Assert.True(Scenes.Wait(() => Fixture.State.FindByName("Biggles").Requests.Contains(me.Id), 3));
			// The alert texts are compared word for word.
			Assert.True(Scenes.Wait(() => search.alert.lbAlert.Text == "The request has been sent.", 1));
			search.AddFriend();
			search.alert.OkPressed();
			Assert.True(Scenes.Wait(() => search.alert.lbAlert.Text == "You've already sent a request to this pilot.", 3));
		}

		[Fact]
		public void FriendsAreInvitedOnlyOnceSignedIn()
		{
			LogIn("Inviter");
			Menu menu = Scenes.MenuScene();
			FriendList list = Open<FriendList>(menu, "FriendList");
			int invitations = Fixture.State.Invitations.Count;
			// Without a Facebook identity, picking friends records no invitation.
			Facebook.FB.PickFriends("501", "502");
			list.FacebookBt();
			Scenes.Wait(() => false, 1);
			Assert.Equal(invitations, Fixture.State.Invitations.Count);

			Facebook.FB.HandIdentity("9001", "Inviter", "inviter@example.com");
			list.FacebookBt();
			// With an identity, the invitation is recorded as the user id, a colon, and the picked
			// ids joined by commas.
			Assert.True(Scenes.Wait(() => Fixture.State.Invitations.Contains("9001:501,502"), 3));
		}
	}
}
