/*
 * Drives the hangar menu end to end against the fixture's server. Each test registers its own
 * pilot with a rank and savings in the server state, signs in through the menu scene into the
 * hangar, and then presses the hangar's buttons and answers its alerts. Some tests change the
 * server-side pilot directly so that the server and the hangar disagree, for example when the
 * server's savings drop below a price the hangar still shows as affordable. Scenes.Wait polls
 * until the server's replies have reached the client.
 */
using System.Linq;
using Server;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class HangarTests : GameTest
	{
		public HangarTests(GameFixture fixture) : base(fixture) { }

		/// <summary>A pilot of his own for each test: the shop state is the servers' and lasts.</summary>
		Pilot NewPilot(string name, int rank, int savings)
		{
			// Registration goes into the fixture's shared server state, so a name used by two
			// tests would collide. Rank and savings are then set directly on the server-side
			// record, before the client signs in and reads them.
			Pilot p = Fixture.State.Register(name, name + "@example.com", "pw", "");
			p.RankId = rank;
			p.Savings = savings;
			return p;
		}

		/// <summary>
		/// Holds the key down for exactly one Engine.Frame and then releases it, so each call moves
		/// a keyboard-driven selection by one step.
		/// </summary>
		static void Key(string key)
		{
			Input.SetKey(key, true);
			Engine.Frame();
			Input.SetKey(key, false);
		}

		/// <summary>
		/// Checks that the open alert mentions the expected text, such as a price or a localised
		/// question, before accepting it. An alert with other wording fails here instead of being
		/// confirmed by mistake.
		/// </summary>
		static void Confirm(AirplaneSelectionMenu hangar, string text)
		{
			Assert.Contains(text, hangar.alert.lbAlert.Text);
			hangar.alert.OkPressed();
		}

		[Fact]
		public void TheHangarShowsItsPlanesTanksAndPilotWithStatsPricesAndLocks()
		{
			NewPilot("Browser", 5, 5000);
			Menu menu = Scenes.MenuScene();
			AirplaneSelectionMenu hangar = Scenes.EnterHangar(menu, "Browser", "pw");
			// All three tutorial panels must be active in turn, and each NextPressed moves on to
			// the next. After the third, the tutorial3 preference is stored as 1.
			foreach (TutorialScript step in new[] { hangar.tutorial1, hangar.tutorial2, hangar.tutorial3 })
			{
				Assert.True(step.gameObject.activeSelf);
				step.NextPressed();
			}
			Assert.Equal(1, PlayerPrefs.GetInt("tutorial3"));

			Assert.Equal("Airco DH2", hangar.title.Text);
			Assert.Equal("110/150", hangar.speed.label.Text);
			// The first plane is already owned, so Continue shows. The next plane costs 1,500 and
			// is not owned, so Buy replaces Continue.
			Assert.True(hangar.continueButton.gameObject.activeSelf);
			hangar.NextButton();
			Assert.Equal("Nieport XI", hangar.title.Text);
			Assert.Equal("1,500", hangar.pricelb.Text);
			Assert.False(hangar.continueButton.gameObject.activeSelf);
			Assert.True(hangar.buyAirplaneButton.gameObject.activeSelf);

			// Arrow keys only move the selection while a hardware joystick is allowed. The flag is
			// switched off again afterwards so later tests start without it.
			InputManager.canHaveHardwareJoystick = true;
			Key("right");
			Assert.Equal("SPAD XIII", hangar.title.Text);
			Key("left");
			Assert.Equal("Nieport XI", hangar.title.Text);
			InputManager.canHaveHardwareJoystick = false;

			// Five more steps past the SPAD reach a plane that a rank-5 pilot cannot buy. Its
			// requirement label ends in "(20)".
			for (int i = 0; i < 5; i++) hangar.NextButton();
			Assert.Equal("Sopwith Camel F.1", hangar.title.Text);
			Assert.True(hangar.lockedLabel.activeSelf);
			Assert.EndsWith("(20)", hangar.requireslb.Text);

			hangar.ShowTanks();
			Assert.Equal("Renault FT 17", hangar.title.Text);
			Assert.Equal("3,000", hangar.pricelb.Text);
			hangar.ShowPilots();
			Assert.Equal("Pilot", hangar.title.Text);
			Assert.Equal("0/1", hangar.pilotParachute.label.Text);

			hangar.GoBackToServerList();
			Assert.True(Scenes.Wait(() => menu.Showing("Menu")));
		}

		[Fact]
		public void BuyingAPlaneOrATankLowersTheSavingsAndARefusalLeavesBuyWorking()
		{
			// Savings of 6000 are enough for each purchase in turn: 6000 − 1500 for the plane
			// leaves 4500, the parachute's 1000 leaves 3500, and the tank's 3000 leaves the 500
			// asserted at the end.
			Pilot buyer = NewPilot("Buyer", 5, 6000);
			Menu menu = Scenes.MenuScene();
			AirplaneSelectionMenu hangar = Scenes.EnterHangar(menu, "Buyer", "pw");
			hangar.NextButton();

			// The server's savings are short though the hangar's are not: refused, and Buy comes back.
			buyer.Savings = 100;
			hangar.BuyAirplane();
			hangar.alert.OkPressed();
			Assert.True(Scenes.Wait(() => hangar.buyAirplaneButton.gameObject.activeSelf));
			// After the refusal the Buy button comes back and the plane is not marked bought, so a
			// later Buy can still go through.
			Assert.False(hangar.airplane.bought);

			buyer.Savings = 6000;
			hangar.BuyAirplane();
			Confirm(hangar, "1500");
			Assert.True(Scenes.Wait(() => hangar.continueButton.gameObject.activeSelf));
			Assert.Equal("4,500", hangar.youhavelb.Text);
			// Plane 7 is the one shown after a single NextButton, and the server has now recorded
			// it among the pilot's planes.
			Assert.Contains(7, buyer.Planes);

			// A tank needs the pilot's parachute first.
			hangar.ShowTanks();
			// Without a parachute, buying the tank first leads through two explanation alerts to
			// the parachute purchase for 1000. Only then can the tank itself be bought for 3000.
			hangar.BuyAirplane();
			Confirm(hangar, LanguageScript.Instance.getLanguage("BeforeTank"));
			Confirm(hangar, LanguageScript.Instance.getLanguage("PilotJumpDesc"));
			Confirm(hangar, "1000");
			Assert.True(Scenes.Wait(() => hangar.pilot.parachute == 1));
			hangar.ShowTanks();
			hangar.BuyAirplane();
			Confirm(hangar, "3000");
			Assert.True(Scenes.Wait(() => hangar.tank.bought));
			Assert.Equal(500, buyer.Savings);
			// The server record and the client's cached savings must both read 500.
			Assert.Equal(500, SmartFoxManager.Instance.savings);
		}

		[Fact]
		public void AStatBarUpgradesItsStatUntilItsMaximumOrTheSavingsRunOut()
		{
			Pilot pilot = NewPilot("Upgrader", 5, 1000);
			// Plane 7 is owned from the start, so its stat bars offer upgrades instead of a
			// purchase.
			Fixture.State.Own(pilot, 7);
			Menu menu = Scenes.MenuScene();
			AirplaneSelectionMenu hangar = Scenes.EnterHangar(menu, "Upgrader", "pw");
			hangar.NextButton();
			UIButton upgrade = hangar.speed.GetComponentInChildren<UIButton>();

			Scenes.Tap(upgrade);
			Confirm(hangar, LanguageScript.Instance.getLanguage("UpgradeNowQ"));
			// The speed upgrade costs 750 here: 1000 − 750 leaves the 250 asserted below, and the
			// bar moves to 126/150.
			Confirm(hangar, "750");
			Assert.True(Scenes.Wait(() => hangar.speed.label.Text == "126/150"));
			Assert.Equal(250, SmartFoxManager.Instance.savings);

			// Short of savings: asked for more points, nothing sent.
			Scenes.Tap(upgrade);
			Confirm(hangar, LanguageScript.Instance.getLanguage("UpgradeNowQ"));
			Assert.Contains(LanguageScript.Instance.getLanguage("NeedMorePoints"), hangar.alert.lbAlert.Text);
			hangar.alert.OkPressed();

			// At the maximum there is nothing more to buy.
			pilot.Upgrades["plane/7/speed"] = 150;
			// Both the server-side upgrade and the client's cached characteristics for plane 7 are
			// raised to 150. UpdateCharacteristics and RepositionAll then redraw the bar, so the
			// tap sees the stat at its maximum.
			SmartFoxManager.airplaneCharacteristics.GetSFSObject(SmartFoxManager.findAirplaneIndex(7)).PutInt("speed", 150);
			hangar.airplane.UpdateCharacteristics();
			hangar.RepositionAll();
			Scenes.Tap(upgrade);
			Assert.Contains(LanguageScript.Instance.getLanguage("UpgradedToMax"), hangar.alert.lbAlert.Text);
			// At the maximum the alert only informs: there is no cancel button and no request goes
			// out.
			Assert.False(hangar.alert.cancelButton.activeSelf);
		}

		[Fact]
		public void APaintIsBoughtWithinTheRankAndTheChosenPaintIsFlown()
		{
			Pilot pilot = NewPilot("Painter", 5, 600);
			Fixture.State.Own(pilot, 7);
			Menu menu = Scenes.MenuScene();
			// A match flight is built before entering the hangar so that Continue at the end can
			// enter a live match.
			Flight.Build(Flight.Match, "multiplayer");
			AirplaneSelectionMenu hangar = Scenes.EnterHangar(menu, "Painter", "pw");
			hangar.DisplayPaint();
			Assert.Equal("Standard", hangar.painttitle.Text);
			hangar.NextPaintButton();
			Assert.Equal("Camouflage", hangar.painttitle.Text);

			// With 100 in savings the Camouflage paint is refused and the button still reads Buy.
			// With 600 it is bought and the button turns to Select.
			pilot.Savings = 100;
			hangar.BuyPaint();
			Assert.True(Scenes.Wait(() => hangar.buyPaintButton.gameObject.activeSelf));
			Assert.Equal(LanguageScript.Instance.getLanguage("Buy"), hangar.buyPaintButton.Text);

			pilot.Savings = 600;
			hangar.BuyPaint();
			Assert.True(Scenes.Wait(() => hangar.buyPaintButton.Text == LanguageScript.Instance.getLanguage("Select")));

			// Signed in again, his other plane shows the paint as his: it is owned by its id.
			hangar.GoBackToServerList();
			Assert.True(Scenes.Wait(() => menu.Showing("Menu")));
			hangar = Scenes.EnterHangar(menu, "Painter", "pw");
			// A different plane, reached after signing in again, shows Camouflage as Select
			// without another purchase. This shows that paint ownership follows the paint's id
			// rather than the plane.
			hangar.NextButton();
			hangar.DisplayPaint();
			hangar.NextPaintButton();
			Assert.Equal(LanguageScript.Instance.getLanguage("Select"), hangar.buyPaintButton.Text);

			hangar.NextPaintButton();
			Assert.Equal("Ace", hangar.painttitle.Text);
			// The Ace paint is above rank 5, so the Buy button is hidden and the requirement label
			// is shown instead.
			Assert.False(hangar.buyPaintButton.gameObject.activeSelf);
			Assert.True(hangar.paintrequires.gameObject.activeSelf);
			hangar.PrevPaintButton();
			// Back on the owned Camouflage, BuyPaint only selects it. The room then reports it as
			// the user variable planetexture with the value "1".
			hangar.BuyPaint();
			hangar.ContinueButtonPressed();
			Assert.True(Scenes.Wait(() => Fixture.SmartFox.FindRoom("Dogfight") != null && Fixture.SmartFox.FindRoom("Dogfight").UserList.Any(u => u.Name == "Painter")));
			Assert.Equal("1", Fixture.SmartFox.FindRoom("Dogfight").UserList.First(u => u.Name == "Painter").GetVariable("planetexture").GetStringValue());
		}
	}
}
