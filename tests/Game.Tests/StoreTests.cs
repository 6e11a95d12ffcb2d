/*
 * Runs store, reward and cross-promotion flows on the built menu scene against the fixture's web
 * server and billing. Effects are checked through pilot state, request counts, panel visibility
 * and console output.
 */
using System;
using System.IO;
using System.Linq;
using Server;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class StoreTests : GameTest
	{
		public StoreTests(GameFixture fixture) : base(fixture) { }

		Pilot LogIn(string name)
		{
			// Registers the pilot in the fixture's server state and gives the client the same
			// credentials.
			Pilot p = Fixture.State.Register(name, name + "@example.com", "pw", "");
			SmartFoxManager.Instance.gamePlayer = name;
			SmartFoxManager.Instance.email = p.Email;
			SmartFoxManager.Instance.password = "pw";
			return p;
		}

		/// <summary>
		/// Counts while holding the lock on the request list, so the count does not run alongside
		/// other code that locks the same list.
		/// </summary>
		int Requests(string path) { lock (Fixture.Web.Requests) return Fixture.Web.Requests.Count(r => r == path); }

		[Fact]
		public void ASubscriptionIsReportedOnlyOncePaidAndTheBuyButtonsFollowThePurchaseSwitch()
		{
			Pilot pilot = LogIn("Subscriber");
			Menu menu = Scenes.MenuScene();
			menu.game.DisplayPanelInMenu("ServersScreen");
			Assert.True(Scenes.Wait(() => menu.Showing("ServersScreen")));
			ServerList servers = Scenes.Panel(menu.Live, "ServersScreen").GetComponent<ServerList>();
			// The baseline lets later counts show whether a new report was sent.
			int reports = Requests("/server/updatepoints.php");

			// Unpaid: nothing is granted, and Subscribe can be pressed again.
			servers.Subscribe();
			// A condition that is never true simply lets six seconds of game time pass.
			Scenes.Wait(() => false, 6);
			Assert.Equal(reports, Requests("/server/updatepoints.php"));
			Assert.False(SmartFoxManager.upgradePurchasesCalled);

			// The finally block clears the paid flag again so that other tests start unpaid.
			Billing.Store.SetPaid(SmartFoxManager.monthlySubscription, true);
			try
			{
				servers.Subscribe();
				Assert.True(Scenes.Wait(() => pilot.SubscribedMonths == 1, 7));
			}
			finally { Billing.Store.SetPaid(SmartFoxManager.monthlySubscription, false); }

			menu.game.BringIn("ProfileEnter");
			// Buying points from either the profile or the friend list opens PurchasePoints.
			Scenes.Panel(menu.Live, "ProfileEnter").GetComponent<ProfileEnter>().BuyPoints();
			Assert.True(menu.Showing("PurchasePoints"));
			menu.game.BringIn("FriendList");
			Scenes.Panel(menu.Live, "FriendList").GetComponent<FriendList>().BuyPoints();
			Assert.True(menu.Showing("PurchasePoints"));

			// Without purchases the buttons are hidden.
			SmartFoxManager.allowPurchases = false;
			// The server list is shown again after the switch changes, and its subscribe button is
			// then expected hidden.
			menu.game.DisplayPanelInMenu("ServersScreen");
			Assert.True(Scenes.Wait(() => menu.Showing("ServersScreen")));
			Assert.False(Scenes.Panel(menu.Live, "ServersScreen").GetComponent<ServerList>().subscribeBt.activeSelf);
			menu.game.BringIn("ProfileEnter");
			Assert.False(Scenes.Panel(menu.Live, "ProfileEnter").GetComponent<ProfileEnter>().buyBt.activeSelf);
		}

		[Fact]
		public void AVideoWatchedToTheEndIsRewardedAndTheServerListReloads()
		{
			Pilot pilot = LogIn("Viewer");
			Menu menu = Scenes.MenuScene();
			menu.game.DisplayPanelInMenu("ServersScreen");
			Assert.True(Scenes.Wait(() => SmartFoxManager.Instance.addressList.Count == 3));
			int lists = Requests("/management/serverlist.php");
			// Two seconds without a finished video leave the savings at 1000.
			Scenes.Wait(() => false, 2);
			Assert.Equal(1000, pilot.Savings);

			Ads.RewardedVideo.Complete();
			// A completed video adds exactly WebServer.VideoReward, counts one view and makes the
			// server list load again.
			Assert.True(Scenes.Wait(() => pilot.Savings == 1000 + WebServer.VideoReward, 3));
			Assert.Equal(1, pilot.VideosWatched);
			Assert.True(Requests("/management/serverlist.php") > lists);
		}

		[Fact]
		public void TheCrossPromotionSpeaksThePlayersLanguageAndOpensItsStorePage()
		{
			Menu menu = Scenes.MenuScene();
			menu.game.DisplayPanelInMenu("OrcsAds");
			Assert.True(Scenes.Wait(() => menu.Showing("OrcsAds")));
			OrcsAds ads = Scenes.Panel(menu.Live, "OrcsAds").GetComponent<OrcsAds>();
			// Only the English version of the ad is shown.
			Assert.True(ads.english.activeSelf);
			Assert.False(ads.spanish.activeSelf);

			TextWriter console = Console.Out;
			StringWriter log = new StringWriter();
			Console.SetOut(log);
			// Download reports the store page it opens on the console, which is captured only for
			// this call.
			try { ads.Download(); }
			finally { Console.SetOut(console); }
			Assert.Contains("Application.OpenURL " + OrcsAds.purchasesiteandroid, log.ToString());
			// The download is remembered in the prefs, and the menu panel is shown again.
			Assert.Equal(1, PlayerPrefs.GetInt("orcsdownload"));
			Assert.True(menu.Showing("Menu"));

			menu.game.BringIn("OrcsAds");
			// Hiding the ad also returns to the menu panel.
			ads.HideMe();
			Assert.True(menu.Showing("Menu"));
		}
	}
}
