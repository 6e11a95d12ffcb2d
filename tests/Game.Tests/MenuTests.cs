/*
 * Drives the main menu through its panels by calling the game manager's panel methods, then polls
 * the live menu until the expected panel shows and checks what that panel displays. Each test
 * builds its own menu scene and works against the fixture's SmartFox object, whose next login
 * answer and Capacity are set just before the action they should affect. The registration checks
 * share two helpers: Register types a name and presses the button, and Alert also waits for the
 * alert, dismisses it and brings the Register panel back, so every case starts from the same
 * screen.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class MenuTests : GameTest
	{
		public MenuTests(GameFixture fixture) : base(fixture) { }

		[Fact]
		public void TheMenuIsBuiltFromItsPrefabAndShowsTheAskedPanel()
		{
			Menu menu = Scenes.MenuScene();
			menu.game.DisplayPanelInMenu("About");
			// Panels appear over later frames, so the check goes through Scenes.Wait instead of
			// asserting right after the call.
			Assert.True(Scenes.Wait(() => menu.Showing("About")));
			// Once About shows, the loading indicator must be off and the menu music must be
			// playing.
			Assert.False(menu.Live.loading.enabled);
			Assert.True(menu.game.musicSource.isPlaying);
			Assert.Contains("Project Lead", Scenes.Panel(menu.Live, "About").GetComponent<AboutPanel>().text.Text);

			// The back key leaves About for the menu; asking again rebuilds the menu, one root only.
			Input.SetKey("escape", true);
			// The key is held for one Engine.Frame and then released, so the press is seen once
			// and does not carry into the steps that follow.
			Engine.Frame();
			Input.SetKey("escape", false);
			Assert.True(menu.Showing("Menu"));
			menu.game.DisplayPanelInMenu("ServersScreen");
			Assert.True(Scenes.Wait(() => menu.Showing("ServersScreen")));
			// Rebuilding the menu after going back must not leave a second MainMenu in the scene.
			Assert.Single(Object.FindObjectsOfType<MainMenu>());
		}

		[Fact]
		public void ANewPilotNameRegistersAndBadNamesAndRefusalsReachTheirAnswers()
		{
			Menu menu = Scenes.MenuScene();
			menu.game.DisplayPanelInMenu("Register");
			Assert.True(Scenes.Wait(() => menu.Showing("Register")));
			FacebookRegisterScript register = Scenes.Panel(menu.Live, "Register").GetComponent<FacebookRegisterScript>();

			// Four refusals in turn: an empty name, a name in non-Latin letters, a taken name, and
			// a name the server answers with NF; none of them may write the registration key.
			Alert(register, "", LanguageScript.Instance.getLanguage("EnterNameAndEmail"));
			Alert(register, "Пилот", LanguageScript.Instance.getLanguage("InvalidChars"));
			Alert(register, "Biggles", "The name Biggles is taken");
			Fixture.SmartFox.AnswerNextLogin("NF");
			Alert(register, "Nobody", LanguageScript.Instance.getLanguage("AccountNotFound"));
			Assert.False(PlayerPrefs.HasKey("dogfightregistration"));

			// The server says a registration is due: only then is it written.
			Fixture.SmartFox.AnswerNextLogin("REG");
			Register(register, "Nobody");
			Assert.True(Scenes.Wait(() => PlayerPrefs.GetString("dogfightregistration") == "yes"));
			Assert.True(menu.Live.updateRequest.activeSelf);

			// With Capacity 0 the server counts as full and the subscription panel is expected;
			// the result is kept and Capacity restored before the assert, so a failed wait does
			// not leave the fixture full for later tests.
			Fixture.SmartFox.Capacity = 0;
			Register(register, "Nobody");
			bool full = Scenes.Wait(() => menu.Showing("PurchaseSubscription"));
			Fixture.SmartFox.Capacity = int.MaxValue;
			Assert.True(full);

			// A new name: the account is made, and the lobby's side opens the hangar.
			menu.game.BringIn("Register");
			Register(register, "Snoopy");
			// Either a team on the main menu or the live menu being gone ends the wait; the hangar
			// is looked up afterwards.
			Assert.True(Scenes.Wait(() => menu.main.team != null || menu.Live == null));
			AirplaneSelectionMenu hangar = Object.FindObjectOfType<AirplaneSelectionMenu>();
			Assert.Equal("Snoopy", hangar.lbName.Text);
			Assert.NotNull(Fixture.State.FindByName("Snoopy"));
			Assert.Equal("Snoopy", PlayerPrefs.GetString("username"));
			// The address connected to is saved along with the name.
			Assert.Equal("127.0.0.1", PlayerPrefs.GetString("serverip"));
		}

		[Fact]
		public void TheServerListShowsEveryServerAndConnectingLeadsToTheLobbyOrBackToTheMenu()
		{
			Menu menu = Scenes.MenuScene();
			menu.game.DisplayPanelInMenu("ServersScreen");
			// The address list fills after the panel opens; three entries are expected.
			Assert.True(Scenes.Wait(() => SmartFoxManager.Instance.addressList.Count == 3));
			ServerList list = Scenes.Panel(menu.Live, "ServersScreen").GetComponent<ServerList>();
			// The first server shows the low capacity marker and the second the half marker.
			Assert.True(list.servers[0].capacity.little.activeSelf);
			Assert.True(list.servers[1].capacity.half.activeSelf);
			// The random-server entry resolves to the local address.
			Assert.Equal("127.0.0.1", list.serverRandom.GetIp());

			// No pilot name yet: log in or register first.
			SmartFoxManager.Instance.gamePlayer = "";
			list.servers[0].Pressed();
			Assert.True(menu.Showing("ChooseLoginOrRegister"));

			// A server that does not answer: the menu comes back and the address is forgotten.
			SmartFoxManager.Instance.gamePlayer = "Biggles";
			SmartFoxManager.Instance.password = "camel";
			// Port 1 is expected not to answer: loading shows while connecting, then the menu
			// returns, loading is off and serverip is removed.
			list.ConnectTo("127.0.0.1:1", false);
			Assert.True(menu.Live.loading.enabled);
			Assert.True(Scenes.Wait(() => menu.Showing("Menu")));
			Assert.False(menu.Live.loading.enabled);
			Assert.False(PlayerPrefs.HasKey("serverip"));

			// A reachable server with the wrong password leads to the login screen, not the menu.
			SmartFoxManager.Instance.password = "wrong";
			list.ConnectTo("127.0.0.1", false);
			Assert.True(Scenes.Wait(() => menu.Showing("LoginScreen")));

			menu.game.BringIn("ServersScreen");
			SmartFoxManager.Instance.password = "camel";
			// With the right password the second server joins the lobby as Biggles, opens the
			// hangar and stores its address.
			list.servers[1].Pressed();
			Assert.True(Scenes.Wait(() => Object.FindObjectOfType<AirplaneSelectionMenu>() != null));
			Assert.True(Fixture.SmartFox.Lobby.UserList.Exists(u => u.Name == "Biggles"));
			Assert.Equal("127.0.0.1", PlayerPrefs.GetString("serverip"));
		}

		/// <summary>
		/// Puts the name in the register form's field and presses Register.
		/// </summary>
		static void Register(FacebookRegisterScript register, string name)
		{
			register.usernameTxt.Text = name;
			register.RegisterBt();
		}

		/// <summary>
		/// The alert must appear as its own line in GUI.Shown, so it is matched after a newline,
		/// and the alert text doubles as the failure message; after OK one frame runs before the
		/// Register panel is brought back.
		/// </summary>
		static void Alert(FacebookRegisterScript register, string name, string alert)
		{
			Register(register, name);
			Assert.True(Scenes.Wait(() => GUI.Shown.Contains("\n" + alert)), alert);
			GUI.Click(LanguageScript.Instance.getLanguage("Ok"));
			Engine.Frame();
			GameManager.Instance().BringIn("Register");
		}
	}
}
