/*
 * Plays whole multiplayer matches against the fixture's server. A helper signs one pilot in
 * through the hangar into the match room, and extra SmartFox clients stand in as other players by
 * logging in, picking a side and a plane, and sending the same extension commands a game would
 * send. Tests then drive the local plane with input axes and keys, push room and user variables or
 * commands from the server side, and wait for the scene to react. Mode rebuilds the match room
 * with chosen mode variables, so most mode tests reset them in a finally block. Waits poll frames
 * until a condition holds or a timeout runs out.
 */
using System.Linq;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class MatchTests : GameTest
	{
		public MatchTests(GameFixture fixture) : base(fixture) { }

		/// <summary>Biggles enters a match from the hangar on his first plane; the scene switches the match on.</summary>
		Flight Join(System.Action<Flight> more = null, string pilot = "Biggles", string password = "camel", bool friendSide = true)
		{
			Menu menu = Scenes.MenuScene();
			menu.main.friendSide = friendSide;
			Flight f = Flight.Build(m => { Flight.Match(m); if (more != null) more(m); }, "multiplayer");
			Scenes.EnterHangar(menu, pilot, password).ContinueButtonPressed();
			Scenes.Wait(() => GameObject.Find("airplane") != null);
			Flight.Live(f);
			Engine.Frame();
			f.match.gameObject.SetActive(true);
			Scenes.Wait(() => !f.missions.loadingText.enabled);
			return f;
		}

		/// <summary>Another player, as another game would be: a plain client that logs in, takes a side and a plane.</summary>
		class Other
		{
			/// <summary>
			/// Each of these is a separate connection with its own user id in the room, unseen by
			/// the local game except through the server.
			/// </summary>
			public readonly SmartFox client = new SmartFox();
			public Room room;
			public Other(string name, string password, string side, int plane)
			{
				// It logs in and joins the lobby, then sends the side and plane choices without a
				// room, since inRoom is false. Only after these calls does it store the last
				// joined room, which later in-room sends target.
				client.Connect("127.0.0.1", SmartFoxManager.defaultPort);
				client.Send(new LoginRequest(name, password, SmartFoxManager.zoneName, new SFSObject()));
				client.Send(new JoinRoomRequest(SmartFoxManager.lobbyName));
				Send("team", o => o.PutUtfString("o", side), false);
				Send("airplane", o => { o.PutUtfString("o", plane.ToString()); o.PutUtfString("t", "0"); }, false);
				room = client.LastJoinedRoom;
			}
			public int Id { get { return client.MySelf.Id; } }
			public void Send(string cmd, System.Action<SFSObject> fill, bool inRoom = true)
			{
				SFSObject o = new SFSObject();
				fill(o);
				// Commands sent with inRoom true go to the stored room. With inRoom false the room
				// argument is null.
				client.Send(new ExtensionRequest(cmd, o, inRoom ? room : null));
			}
			/// <summary>His shot on this game's player, in his current life.</summary>
			public void HitMe(float power)
			{
				// The target is the local player's SmartFox id, and the "in" field carries the
				// local character's internal id. This ties the hit to the local player's current
				// life.
				Send("ef", o => { o.PutInt("n", SmartFoxManager.Connection.MySelf.Id); o.PutFloat("power", power); o.PutInt("in", MovingCharacter.internalId); });
			}
			/// <summary>A position report, stamped with this game's own clock.</summary>
			public void Move(Vector3 p, long clock)
			{
				// Sends a level orientation (rw 1) and a forward speed of 40 on z. The clock value
				// is the sender's own, and only the difference between one sender's reports needs
				// to make sense.
				Send("m", o =>
				{
					o.PutFloat("x", p.x); o.PutFloat("y", p.y); o.PutFloat("z", p.z);
					o.PutFloat("rx", 0); o.PutFloat("ry", 0); o.PutFloat("rz", 0); o.PutFloat("rw", 1);
					o.PutFloat("vx", 0); o.PutFloat("vy", 0); o.PutFloat("vz", 40);
					o.PutFloat("r", 50); o.PutLong("t", clock); o.PutInt("c", -1);
				});
			}
		}

		/// <summary>
		/// Only tagged enemies that have a PropellerManager are counted, so this counts other
		/// players' planes and no other enemy-tagged objects.
		/// </summary>
		static GameObject[] Enemies() { return GameObject.FindGameObjectsWithTag("enemy").Where(g => g.GetComponent<PropellerManager>() != null).ToArray(); }

		[Fact]
		public void OtherPlayersAppearMoveFightAndGo()
		{
			Flight f = Join();
			Other ginger = new Other("Ginger", "pup", "b", 2);
			Other red = new Other("Richthofen", "triplane", "b", 2);
			// Two games with different clocks: each one's reports count.
			ginger.Move(new Vector3(0, 200, 0), 900000000);
			red.Move(new Vector3(300, 200, 0), 1000);
			Assert.True(Scenes.Wait(() => Enemies().Length == 2, 2));
			ginger.Move(new Vector3(0, 200, 100), 900000100);
			red.Move(new Vector3(300, 200, 100), 1100);
			Assert.True(Scenes.Wait(() => Enemies().All(e => e.transform.position.z > 20), 3));

			// His hit reaches only its target, once that target rolls away from its base.
			Input.SetAxis("Throttle", 1);
			// Five seconds at full throttle take the plane off its base, where hits do not yet
			// count. The next hit of power 2 must then lower hitNumber by exactly 2.
			Scenes.Wait(() => false, 5);
			Input.SetAxis("Throttle", 0);
			float hits = f.Character.hitNumber;
			ginger.HitMe(2);
			Assert.True(Scenes.Wait(() => f.Character.hitNumber == hits - 2, 1));

			// Brought down, then gone when he leaves; the match goes on.
			ginger.Send("e", o => o.PutInt("n", -1));
			Scenes.Wait(() => false, 1);
			ginger.client.Disconnect();
			Assert.True(Scenes.Wait(() => Enemies().Length == 1, 2));
			Assert.True(SmartFoxManager.IsMultiplayer);
			red.client.Disconnect();
		}

		[Fact]
		public void ContinueWithAnOwnedPlaneJoinsTheGameRoomAndStartsTheMatch()
		{
			Menu menu = Scenes.MenuScene();
			Flight f = Flight.Build(Flight.Match, "multiplayer");
			AirplaneSelectionMenu hangar = Scenes.EnterHangar(menu, "Biggles", "camel");
			// Menu.Live is still null in the hangar; it is only set once the match is running.
			Assert.True(menu.Live == null);
			// Walking was on in an earlier room; this one does not say so.
			SmartFoxManager.walkEnabled = true;

			// Plane 7 is not his: Continue is refused.
			hangar.NextButton();
			// Plane 7, one step along, is not owned, so Continue shows the NotAllowedPlane alert
			// instead of joining. PrevButton goes back to plane 0, which is owned.
			Assert.Equal(7, hangar.airplane.idaviones);
			hangar.ContinueButtonPressed();
			Assert.Equal(LanguageScript.Instance.getLanguage("NotAllowedPlane"), hangar.alert.lbAlert.Text);
			hangar.alert.OkPressed();

			hangar.PrevButton();
			hangar.ContinueButtonPressed();
			Assert.True(Scenes.Wait(() => GameObject.Find("airplane") != null));
			Room game = Fixture.SmartFox.FindRoom("Dogfight");
			User biggles = game.UserList.Find(u => u.Name == "Biggles");
			// The game room now carries plane "0" and type "a" as the pilot's user variables.
			Assert.Equal("0", biggles.GetVariable("plane").GetStringValue());
			Assert.Equal("a", biggles.GetVariable("type").GetStringValue());
			Assert.True(SmartFoxManager.IsMultiplayer);

			// The scene switches the match on once the plane has started.
			Flight.Live(f);
			Engine.Frame();
			f.match.gameObject.SetActive(true);
			Assert.True(Scenes.Wait(() => f.missions.loadingText.enabled == false));
			Assert.Equal(GameTypeEnum.BombHangar, SmartFoxManager.gameType);
			Assert.True(f.plane.movingCharacter is MovingCharacterAirplane);
			// A room that does not turn walking on clears the walkEnabled flag that was set
			// before.
			Assert.False(SmartFoxManager.walkEnabled);
		}

		static string Chat() { return string.Join("\n", ChatWindow.Instance().Lines); }
		/// <summary>The chat as it reads, without its colour marks.</summary>
		static string Plain() { return System.Text.RegularExpressions.Regex.Replace(Chat(), @"\[#\w+\]", ""); }

		[Fact]
		public void ChatLinesReachTheMatchButAnotherSidesTeamLines()
		{
			Flight f = Join();
			Other ginger = new Other("Ginger", "pup", "b", 2);
			// The first message has no parameters and reaches this game. The second carries t set
			// to 1, a team line for the second player's side "b", and must not appear in this
			// game's chat.
			ginger.client.Send(new PublicMessageRequest("Tally ho", null, ginger.room));
			SFSObject team = new SFSObject();
			team.PutInt("t", 1);
			ginger.client.Send(new PublicMessageRequest("Their base is open", team, ginger.room));
			Assert.True(Scenes.Wait(() => Chat().Contains("Tally ho"), 1));
			Assert.DoesNotContain("Their base is open", Chat());

			ChatWindow chat = ChatWindow.Instance();
			chat.input.Text = "Coming!";
			chat.input.Commit();
			Assert.True(Scenes.Wait(() => Chat().Contains("Coming!"), 1));
			int lines = chat.Lines.Count;
			// A line of spaces is committed but adds no chat line, so the count stays where it was
			// after "Coming!".
			chat.input.Text = "   ";
			chat.input.Commit();
			Scenes.Wait(() => false, 0.5f);
			Assert.Equal(lines, chat.Lines.Count);

			// With plane chat turned off, public messages from the room no longer enter the chat
			// window.
			SmartFoxManager.Instance.EnabledPlaneChat = false;
			ginger.client.Send(new PublicMessageRequest("Anyone?", null, ginger.room));
			Scenes.Wait(() => false, 0.5f);
			Assert.DoesNotContain("Anyone?", Chat());
			ginger.client.Disconnect();
		}

		[Fact]
		public void TheServerEndsTheMatchMovesOrDismissesThePlayerAndTellsHisLevel()
		{
			Flight f = Join();
			User me = Fixture.SmartFox.FindUser("Biggles");
			Room game = Fixture.SmartFox.FindRoom("Dogfight");
			SFSObject line = new SFSObject();
			line.PutUtfString("msg", "Double points tonight");
			// The same line is sent both as "info" and as "msg", and the text only needs to appear
			// somewhere in the chat. Raising rankid to 6 must add exactly one IsNow line and
			// update the cached rank.
			Fixture.SmartFox.Send(me, "info", line);
			Fixture.SmartFox.Send(me, "msg", line);
			Fixture.SmartFox.SetUserVariable(me, "rankid", 6);
			Fixture.SmartFox.SetUserVariable(me, "savings", 4000);
			Assert.True(Scenes.Wait(() => Chat().Contains("Double points tonight"), 1));
			Assert.Equal(1, ChatWindow.Instance().Lines.Count(l => l.Contains(LanguageScript.Instance.getLanguage("IsNow"))));
			Assert.Equal(6, SmartFoxManager.Instance.rankId);

			SFSObject won = new SFSObject();
			won.PutUtfString("game", "a");
			// A "game" result of "a", the local side, shows YouWin. A later result of "b" must not
			// change the message already on screen.
			Fixture.SmartFox.SendToRoom(game, "game", won);
			Assert.True(Scenes.Wait(() => f.screen.displayMenu.gameObject.activeSelf, 1));
			Assert.Equal(LanguageScript.Instance.getLanguage("YouWin"), f.screen.displayMenu.message.Text);
			SFSObject lost = new SFSObject();
			lost.PutUtfString("game", "b");
			Fixture.SmartFox.SendToRoom(game, "game", lost);
			Scenes.Wait(() => false, 0.5f);
			Assert.Equal(LanguageScript.Instance.getLanguage("YouWin"), f.screen.displayMenu.message.Text);

			// Moved to another server: told so, the address kept, back to the menu.
			SFSObject move = new SFSObject();
			// A "server" command stores the new address as the connection IP, disconnects, and
			// returns to the main menu.
			move.PutUtfString("server", "127.0.0.1:9944");
			Fixture.SmartFox.Send(me, "server", move);
			Assert.True(Scenes.Wait(() => GameManager.Instance().mainMenu != null && Scenes.Panel(GameManager.Instance().mainMenu, "Menu").activeSelf, 2));
			Assert.Equal("127.0.0.1:9944", SmartFoxManager.Instance.ConnectionIP);
			Assert.False(SmartFoxManager.IsConnected());
		}

		[Fact]
		public void ALostConnectionEndsTheMatch()
		{
			Flight f = Join();
			// Stopping and restarting the server drops the client's connection. The match's end
			// menu then shows ErrorConnection.
			Fixture.SmartFox.Stop();
			Fixture.SmartFox.Start();
			Assert.True(Scenes.Wait(() => f.screen.displayMenu.gameObject.activeSelf, 1));
			Assert.Equal(LanguageScript.Instance.getLanguage("ErrorConnection"), f.screen.displayMenu.message.Text);
		}

		[Fact]
		public void QuitSendsThePlayerBackToTheMenu()
		{
			Flight f = Join();
			// An empty "quit" command is enough to disconnect the client and show the main menu's
			// Menu panel.
			Fixture.SmartFox.Send(Fixture.SmartFox.FindUser("Biggles"), "quit", new SFSObject());
			Assert.True(Scenes.Wait(() => GameManager.Instance().mainMenu != null && Scenes.Panel(GameManager.Instance().mainMenu, "Menu").activeSelf, 2));
			Assert.False(SmartFoxManager.IsConnected());
		}

		[Fact]
		public void OnlineAHitPlaneStoppedOnItsBaseIsRepairedAndEarnsASafeLanding()
		{
			// The achievement key is deleted first, so the later check for 1 can only pass through
			// this run.
			PlayerPrefs.DeleteKey("achievement_" + Achievements.SAFELANDING);
			// The network side's bomb is pointed at the plane's own bomb so that bombs sent by
			// other players can be played on this client.
			Flight f = Join(m => m.network.bomb = m.plane.bomb);
			Other ginger = new Other("Ginger", "pup", "b", 2);
			// Past the spawn immunity, rolling along his own runway: a hit counts there.
			Scenes.Wait(() => false, 6);
			Input.SetAxis("Throttle", 1);
			Assert.True(Scenes.Wait(() => f.plane.getSpeed() > 5, 3));
			float full = f.Character.hitNumber;
			ginger.HitMe(2);
			Assert.True(Scenes.Wait(() => f.Character.hitNumber == full - 2, 1));

			Input.SetAxis("Throttle", 0);
			// Engine off and the x key held: hitNumber must climb back to its full value within 20
			// seconds, and the safe-landing achievement must then be stored.
			Input.SetKey("x", true);
			Assert.True(Scenes.Wait(() => f.Character.hitNumber == full, 20));
			Input.SetKey("x", false);
			Assert.True(Scenes.Wait(() => PlayerPrefs.GetInt("achievement_" + Achievements.SAFELANDING) == 1, 2));

			// A bomb he let go above the plane before leaving still brings it down.
			Vector3 above = f.Body.position + Vector3.up * 30;
			// Position 30 m above the plane, identity direction (dw 1) and zero velocity. The bomb
			// falls straight down onto the plane, and the end menu must show even though its
			// sender has disconnected.
			ginger.Send("b", o =>
			{
				o.PutFloat("x", above.x); o.PutFloat("y", above.y); o.PutFloat("z", above.z);
				o.PutFloat("dx", 0); o.PutFloat("dy", 0); o.PutFloat("dz", 0); o.PutFloat("dw", 1);
				o.PutFloat("vx", 0); o.PutFloat("vy", 0); o.PutFloat("vz", 0);
			});
			ginger.client.Disconnect();
			Assert.True(Scenes.Wait(() => f.screen.displayMenu.gameObject.activeSelf, 5));
		}

		[Fact]
		public void TheRoomsWeatherChangesTheSky()
		{
			// The highest quality level is set before the flight is built, so the weather
			// particles and clouds are created.
			QualityManager.Instance.qualityLevel = QualityManager.Six;
			// A device that writes decimals with a comma reads the layout as any other.
			System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
			// German culture writes 1.5 as "1,5". The laid-out clouds must still read 7 particles
			// and a random speed of 1.5, so the layout is parsed independently of culture. The
			// culture is restored before the assertions.
			System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
			Flight f = Join(m =>
			{
				TerrainManager world = Scenes.Child<TerrainManager>(m.baseGame, "terrainManager");
				// A terrain manager without detailed terrain, shared by the network and the FPS
				// display, with particle objects ready for snow and rain to switch.
				world.privDetailedTerrain = null;
				m.network.terrainManager = world;
				m.screen.snowParticles = new[] { new GameObject("snowNear", typeof(ParticleEmitter)), new GameObject("snowFar", typeof(ParticleEmitter)) };
				m.screen.weatherParticles = new[] { new GameObject("rain", typeof(ParticleEmitter)) };
				CloudC clouds = Scenes.Clouds(m.baseGame, world, 5);
				// The hand-made clouds start inactive. The assertions below read the layout from
				// the scene's CloudC after the match has started.
				clouds.gameObject.SetActive(false);
				HUDFPS fps = Scenes.Child<HUDFPS>(m.baseGame, "fps");
				fps.terrainManager = world;
				fps.clouds = clouds.gameObject;
			});
			// The match sky holds the clouds laid out in the game's bundle.
			MoveCloudC[] laidOut = Object.FindObjectOfType<CloudC>().getClouds();
			System.Globalization.CultureInfo.CurrentCulture = culture;
			Assert.Equal(7, laidOut.Sum(c => c.GetComponent<ParticleEmitter>().particleCount));
			Assert.Equal(1.5f, laidOut[0].randomSpeed);
			UniStormWeatherSystem_C sky = f.network.terrainManager.uniStorm;
			Room game = Fixture.SmartFox.FindRoom("Dogfight");
			// Each weather word, as the room variable "weather", sets SmartFoxManager.weather and
			// the sky's values: Snow gives temperature 25, Rain gives 60 with forecaster 3, and
			// Sun gives forecaster 4.
			Fixture.SmartFox.SetRoomVariable(game, "weather", "Snow");
			Assert.True(Scenes.Wait(() => SmartFoxManager.weather == WeatherType.Snow, 1));
			Assert.Equal(25, sky.temperature);
			Fixture.SmartFox.SetRoomVariable(game, "weather", "Rain");
			Assert.True(Scenes.Wait(() => SmartFoxManager.weather == WeatherType.Rain, 1));
			Assert.Equal(60, sky.temperature);
			Assert.Equal(3, sky.weatherForecaster);
			// Another word changes nothing.
			Fixture.SmartFox.SetRoomVariable(game, "weather", "Fog");
			Scenes.Wait(() => false, 0.5f);
			Assert.Equal(WeatherType.Rain, SmartFoxManager.weather);
			Fixture.SmartFox.SetRoomVariable(game, "weather", "Sun");
			Assert.True(Scenes.Wait(() => sky.weatherForecaster == 4, 1));
		}

		/// <summary>Off the runway at full throttle, then lifted 60 m.</summary>
		static void TakeOff(Flight f)
		{
			Input.SetAxis("Throttle", 1);
			Scenes.Wait(() => false, 5);
			Input.SetAxis("Throttle", 0);
			// Five seconds at full throttle leave the runway, and the body is then moved 60 m up
			// so the plane is clearly airborne.
			f.Body.position += Vector3.up * 60;
		}

		[Fact]
		public void OnlineTheGunsNeedFlightAndRoundsAndABurningPlaneRestartsOnItsSpawn()
		{
			Flight f = Join();
			Other ginger = new Other("Ginger", "pup", "b", 2);
			var heard = new System.Collections.Generic.List<string>();
			// Records the command of each extension response the second client receives. Its
			// events are only delivered when ProcessEvents runs, which the wait below calls.
			ginger.client.AddEventListener(SFSEvent.EXTENSION_RESPONSE, e => heard.Add((string)e.Params["cmd"]));
			Scenes.Wait(() => false, 1);
			Vector3 spawn = f.Body.position;
			int rounds = f.plane.numberOfFires;
			Input.SetKey("space", true);
			Scenes.Wait(() => false, 0.5f);
			Input.SetKey("space", false);
			// On the ground, holding fire for half a second uses no rounds.
			Assert.Equal(rounds, f.plane.numberOfFires);

			// Airborne with two rounds left: two shots, then the fire button tells him he is out.
			TakeOff(f);
			// With two rounds left, holding fire for up to 2 seconds must bring the count to 0.
			// After that, the fire button only shows the OutOfAmmo warning.
			f.plane.numberOfFires = 2;
			Input.SetKey("space", true);
			Assert.True(Scenes.Wait(() => f.plane.numberOfFires == 0, 2));
			Input.SetKey("space", false);
			Scenes.Wait(() => false, 0.5f);
			f.screen.FireButtonPress();
			Assert.Equal(LanguageScript.Instance.getLanguage("OutOfAmmo"), f.missions.warnings.text.Text);

			// Shot down, without a parachute: Retry sets him back on his spawn and tells the others.
			ginger.HitMe(1000);
			Assert.True(Scenes.Wait(() => f.screen.displayMenu.gameObject.activeSelf, 1));
			Assert.Contains(LanguageScript.Instance.getLanguage("NeedParachute"), f.screen.displayMenu.message.Text);
			heard.Clear();
			// The left button, Retry, must send "re" to the other players and put the plane back
			// within 3 m of where it spawned, alive.
			f.screen.displayMenu.LeftPressed();
			Assert.True(Scenes.Wait(() => { ginger.client.ProcessEvents(); return heard.Contains("re"); }, 2));
			Assert.True(Scenes.Wait(() => Vector3.Distance(spawn, f.Body.position) < 3, 1));
			Assert.False(f.plane.isDead());
			ginger.client.Disconnect();
		}

		/// <summary>His pilot has the parachute while this runs.</summary>
		Flight WithParachute(System.Func<Flight> run)
		{
			Server.Pilot biggles = Fixture.State.Pilots.First(p => p.Name == "Biggles");
			// The upgrade is set on the server's record of the pilot for the length of run and
			// removed in the finally block, so later tests join without a parachute.
			biggles.Upgrades["pilot/1/parachute"] = 1;
			try { return run(); }
			finally { biggles.Upgrades.Remove("pilot/1/parachute"); }
		}

		/// <summary>Shot down climbing high above the field, he jumps and lands; his own wreck does not end it.</summary>
		Flight BailOut()
		{
			Flight f = Join();
			TakeOff(f);
			Other ginger = new Other("Ginger", "pup", "b", 2);
			ginger.HitMe(1000);
			Assert.True(Scenes.Wait(() => f.screen.displayMenu.gameObject.activeSelf, 1));
			Assert.Equal(LanguageScript.Instance.getLanguage("AirplaneOnFire"), f.screen.displayMenu.message.Text);
			ginger.client.Disconnect();

			// On a burning plane the right button jumps. The body is pitched 30 degrees up on
			// every polled frame until the parachuter takes over.
			f.screen.displayMenu.RightPressed();
			// Still climbing steeply when he leaves the plane.
			Assert.True(Scenes.Wait(() => { f.Body.transform.rotation = Quaternion.Euler(-30, 0, 0); return f.plane.movingCharacter is MovingCharacterParachuter; }, 3));
			float high = f.Body.position.y;
			// He floats down for up to 40 seconds before walking as an FPS character. He must land
			// more than 30 m below where the parachute opened, with no end menu, because his own
			// falling wreck does not end the match.
			Assert.True(Scenes.Wait(() => f.plane.movingCharacter is MovingCharacterFPS, 40));
			Assert.False(f.screen.displayMenu.gameObject.activeSelf);
			Assert.True(f.Body.position.y < high - 30);
			return f;
		}

		[Fact]
		public void ABurningPilotBailsOutFloatsDownAndWalksOn()
		{
			Flight f = WithParachute(BailOut);
			// Tanks are off in this room: none waits for him.
			Assert.Null(((MovingCharacterFPS)f.plane.movingCharacter).tank);

			Vector3 landed = f.Body.position;
			// Two seconds of forward input must carry the walking pilot more than 3 m from where
			// he landed.
			Input.SetAxis("Vertical", 1);
			Scenes.Wait(() => false, 2);
			Input.SetAxis("Vertical", 0);
			Assert.True(Vector3.Distance(landed, f.Body.position) > 3);
		}

		[Fact]
		public void ALandedSoldierWalksToHisTankDrivesItAndFires()
		{
			// With tankEnabled set to 1 a tank is placed for the landed pilot. Forward input walks
			// him into it and the tank view takes over. The setting goes back to 0 in the finally
			// block.
			Mode("tankEnabled", 1);
			try
			{
				Flight f = WithParachute(BailOut);
				Assert.NotNull(((MovingCharacterFPS)f.plane.movingCharacter).tank);
				Input.SetAxis("Vertical", 1);
				Assert.True(Scenes.Wait(() => f.plane.movingCharacter is MovingCharacterTank, 5));
				Assert.True(f.screen.hudManager.isTankView());

				Vector3 from = f.Body.position;
				Scenes.Wait(() => false, 2);
				Input.SetAxis("Vertical", 0);
				Assert.True(Vector3.Distance(from, f.Body.position) > 5);
				Input.SetKey("space", true);
				// Fire in the tank must create at least one tank shell trajectory within a second.
				Assert.True(Scenes.Wait(() => Object.FindObjectsOfType<TankBombTrajectory>().Length > 0, 1));
				Input.SetKey("space", false);
			}
			finally { Mode("tankEnabled", 0); }
		}

		/// <summary>The two flags on kinematic triggers at their bases, and the own base's flag house.</summary>
		static void Flags(Flight f)
		{
			GameObject flags = new GameObject("flags");
			flags.transform.parent = f.baseGame.transform;
			// The flag objects are built under an inactive parent. The flag test later finds the
			// enemy flag active once the match runs with flagBegins 0.
			flags.SetActive(false);
			FlagHouse house = Scenes.Child<FlagHouse>(flags, "friendHouse");
			house.transform.position = new Vector3(0, 1.5f, -150);
			// The flag house is a 20 m trigger cube at the own base, z −150. The other flag sits
			// at z 150.
			house.gameObject.AddComponent<BoxCollider>().size = new Vector3(20, 20, 20);
			house.GetComponent<BoxCollider>().isTrigger = true;
			house.myFlag = f.network.friendFlag = Flag(f, flags, true, f.plane.friendFlagPosition, house.transform.position);
			house.theOtherFlag = f.network.enemyFlag = Flag(f, flags, false, f.plane.enemyFlagPosition, new Vector3(0, 1.5f, 150));
		}

		static FlagController Flag(Flight f, GameObject flags, bool friend, Transform home, Vector3 at)
		{
			FlagController flag = Scenes.Child<FlagController>(flags, friend ? "friendFlag" : "enemyFlag");
			flag.friendFlag = friend;
			flag.movingairplane = f.plane;
			flag.network = f.network;
			flag.baseGame = f.baseGame.transform;
			Scenes.Wire(flag);
			// The plane's home marker for the flag is moved into the base game and put at the
			// flag's spot. IsAtBase and the asserted return positions compare against this marker.
			home.parent = f.baseGame.transform;
			flag.transform.position = home.position = at;
			Rigidbody body = flag.gameObject.AddComponent<Rigidbody>();
			// A kinematic rigidbody without gravity keeps the 4 m trigger fixed, yet still gives
			// trigger events when the plane's body is moved into it.
			body.isKinematic = true;
			body.useGravity = false;
			flag.gameObject.AddComponent<BoxCollider>().size = new Vector3(4, 4, 4);
			flag.GetComponent<BoxCollider>().isTrigger = true;
			return flag;
		}

		[Fact]
		public void TheEnemyFlagBroughtHomeWinsTheMatch()
		{
			Mode("flagBegins", 0);
			// One flag brought home wins the match here. The finally block restores flagBegins to
			// −1 and the winning score to 3 for the other tests.
			Fixture.SmartFox.FlagScoreToWin = 1;
			try
			{
				Flight f = Join(Flags);
				FlagController enemy = f.network.enemyFlag;
				Assert.True(enemy.gameObject.activeInHierarchy);
				Room game = Fixture.SmartFox.FindRoom("Dogfight");
				// Once set on his spawn, straight onto the enemy flag, then home with it.
				Scenes.Wait(() => false, 1);

				f.Body.position = enemy.transform.position;
				f.Body.velocity = Vector3.zero;
				Assert.True(Scenes.Wait(() => enemy.DoIHaveFlag(), 2));
				// Picking the flag up must set the room variable fue to the local user's id.
				Assert.True(Scenes.Wait(() => game.GetVariable("fue").GetIntValue() == SmartFoxManager.Connection.MySelf.Id, 1));

				f.Body.position = f.network.friendFlag.transform.position;
				f.Body.velocity = Vector3.zero;
				Assert.True(Scenes.Wait(() => f.screen.displayMenu.gameObject.activeSelf, 3));
				Assert.Equal(LanguageScript.Instance.getLanguage("YouWin"), f.screen.displayMenu.message.Text);
				Assert.True(enemy.IsAtBase());
				// After the win the enemy flag is back on its home marker.
				Assert.Equal(f.plane.enemyFlagPosition.position, enemy.transform.position);
			}
			finally
			{
				Mode("flagBegins", -1);
				Fixture.SmartFox.FlagScoreToWin = 3;
			}
		}

		[Fact]
		public void TheOwnFlagDroppedByAnEnemyGoesBackToBaseWhenTouched()
		{
			Mode("flagBegins", 0);
			try
			{
				Flight f = Join(Flags);
				FlagController own = f.network.friendFlag;
				Other ginger = new Other("Ginger", "pup", "b", 2);
				Scenes.Wait(() => false, 1);
				// An "fpu" command with f set to true takes the own flag away from base. The "fd"
				// command then drops it at z −100 with identity rotation (rw 1).
				ginger.Send("fpu", o => o.PutBool("f", true));
				Assert.True(Scenes.Wait(() => !own.IsAtBase(), 1));
				Vector3 dropped = new Vector3(0, 1.5f, -100);
				ginger.Send("fd", o =>
				{
					o.PutBool("f", true);
					o.PutFloat("x", dropped.x); o.PutFloat("y", dropped.y); o.PutFloat("z", dropped.z);
					o.PutFloat("rx", 0); o.PutFloat("ry", 0); o.PutFloat("rz", 0); o.PutFloat("rw", 1);
				});
				Assert.True(Scenes.Wait(() => Chat().Contains("Ginger dropped the flag."), 1));
				Assert.True(Scenes.Wait(() => Vector3.Distance(own.transform.position, dropped) < 2, 2));

				// Touching the dropped own flag returns it to its home marker. The room variable
				// fzf must also go back to 0.
				f.Body.position = own.transform.position;
				f.Body.velocity = Vector3.zero;
				Assert.True(Scenes.Wait(() => own.IsAtBase(), 2));
				Assert.Equal(f.plane.friendFlagPosition.position, own.transform.position);
				// The room forgets where it lay: a late joiner finds it at base.
				Assert.True(Scenes.Wait(() => Fixture.SmartFox.FindRoom("Dogfight").GetVariable("fzf").GetDoubleValue() == 0, 1));
				ginger.client.Disconnect();
			}
			finally { Mode("flagBegins", -1); }
		}

		/// <summary>The zeppelin, its hull "L9-zepp" between its two fans, off until the mode begins.</summary>
		static void Zeppelin(Flight f)
		{
			GameObject sky = new GameObject("zeppelinSky");
			sky.transform.parent = f.baseGame.transform;
			sky.SetActive(false);
			ZeppelinMultiplayerMove zeppelin = Scenes.Child<ZeppelinMultiplayerMove>(sky, "L9-zepp");
			// The hull's 10 m collider sits between two fans at x ±20, each with a 4 m collider.
			// The fans are the zeppelin's rotorSmokes.
			zeppelin.gameObject.AddComponent<BoxCollider>().size = new Vector3(10, 10, 10);
			zeppelin.rotorSmokes = new[] { Fan(zeppelin, "Fan", 20), Fan(zeppelin, "FanTwo", -20) };
			zeppelin.bar = new GameObject("lifeBar").transform;
			zeppelin.bar.parent = zeppelin.transform;
			// The zeppelin starts inactive and is handed to the match, which is asserted to have
			// switched it on once zepBegins is 0.
			zeppelin.gameObject.SetActive(false);
			f.match.zeppelin = zeppelin;
		}

		static Healthbar Fan(ZeppelinMultiplayerMove zeppelin, string name, float x)
		{
			Healthbar fan = Scenes.Child<Healthbar>(zeppelin.gameObject, name);
			fan.transform.localPosition = new Vector3(x, 0, 0);
			fan.gameObject.AddComponent<BoxCollider>().size = new Vector3(4, 4, 4);
			return fan;
		}

		[Fact]
		public void TheZeppelinsFansShieldItUntilTheyAreDownThenItsAttackersBringItDown()
		{
			// Each fan takes 2 hits and the hull takes 3. Mode accepts pairs, so the doubles are
			// stored as room variables.
			Mode("zepBegins", 0, "zepFan1", 2d, "zepFan2", 2d, "zepLife", 3d);
			try
			{
				// Joins as the second pilot on the other side, with friendSide set to false, where
				// the match asks him to bring the zeppelin down and gives him no bombs.
				Flight f = Join(Zeppelin, "Richthofen", "triplane", false);
				ZeppelinMultiplayerMove zeppelin = f.match.zeppelin;
				Assert.True(zeppelin.gameObject.activeInHierarchy);
				Assert.Equal(LanguageScript.Instance.getLanguage("BringZepDown"), f.missions.centeredText.text.Text);
				Assert.Equal(0, f.plane.numberOfBombs);
				f.screen.BombButtonPress();
				Assert.Equal(LanguageScript.Instance.getLanguage("NoBombsWithZep"), f.missions.warnings.text.Text);

				TakeOff(f);
				// The zeppelin's path holds it 80 m ahead; each burst is aimed at one of its parts.
				GameObject way = new GameObject("zeppelinPath");
				way.SetActive(false);
				iTweenPath path = way.AddComponent<iTweenPath>();
				path.pathName = "zeppelin";
				// Both path nodes are the same point 80 m ahead of the plane, so the zeppelin
				// holds still there. The path object stays inactive while its nodes are added.
				path.nodes.Add(f.plane.transform.position + f.plane.transform.forward * 80);
				path.nodes.Add(path.nodes[0]);
				way.SetActive(true);
				// Fires for up to a second while turning the body toward one part on each polled
				// frame. It returns whether the given condition became true in that time.
				System.Func<Transform, System.Func<bool>, bool> burst = (part, done) =>
				{
					Input.SetKey("space", true);
					bool ok = Scenes.Wait(() =>
					{
						f.Body.rotation = Quaternion.LookRotation(part.position - f.plane.transform.position);
						return done();
					}, 1);
					Input.SetKey("space", false);
					return ok;
				};
				// While both fans still stand, fire at the hull must not bring its hits below 3,
				// and its life bar stays hidden. Once both fans are down the bar shows and hull
				// fire ends the match with YouWin.
				Assert.False(burst(zeppelin.transform, () => zeppelin.hitsLeft < 3));
				Assert.False(zeppelin.bar.gameObject.activeSelf);
				Assert.True(burst(zeppelin.rotorSmokes[0].transform, () => zeppelin.rotorSmokes[0].hitsLeft <= 0));
				Assert.True(burst(zeppelin.rotorSmokes[1].transform, () => zeppelin.rotorSmokes[1].hitsLeft <= 0));
				Assert.True(zeppelin.bar.gameObject.activeSelf);
				Assert.True(burst(zeppelin.transform, () => f.screen.displayMenu.gameObject.activeSelf));
				Assert.Equal(LanguageScript.Instance.getLanguage("YouWin"), f.screen.displayMenu.message.Text);
			}
			finally { Mode("zepBegins", -1); }
		}

		/// <summary>The enemy airfield, whose hangar "he1" HangarStatus loads a second in, and a breakable road.</summary>
		static void Airfield(Flight f)
		{
			HangarStatus airfield = Scenes.Child<HangarStatus>(f.baseGame, "airportenemy");
			// HangarStatus loads after a delay of 1. The hangars prefab holds an object "he1"
			// whose child "walls" carries a 12×6×12 collider.
			airfield.load = 1;
			airfield.treesPrefab = Scenes.Prefab("hangars", root =>
			{
				HangarCollider walls = Scenes.Child<HangarCollider>(new GameObject("he1"), "walls");
				walls.transform.parent.parent = root.transform;
				walls.gameObject.AddComponent<BoxCollider>().size = new Vector3(12, 6, 12);
			});
			GameObject roads = new GameObject("roads");
			roads.transform.parent = f.baseGame.transform;
			BreakableRoad road = Scenes.Child<BreakableRoad>(roads, "road1");
			road.gameObject.AddComponent<BoxCollider>();
			// The road has its own collider plus sides and center children, each with a collider.
			// A broken road must switch its own collider off while keeping center's on.
			road.sides = new GameObject("sides", typeof(BoxCollider));
			road.center = new GameObject("center", typeof(BoxCollider));
			road.sides.transform.parent = road.center.transform.parent = road.transform;
			f.network.roads = new[] { road };
		}

		[Fact]
		public void ABombOnAHangarTakesItDownAndARoadBrokenElsewhereBreaksHere()
		{
			// The room variable he1 starts as "1" and must turn "0" once the hangar is bombed. The
			// finally block removes it from the room settings.
			Mode("he1", "1");
			try
			{
				Flight f = Join(Airfield);
				Assert.Equal(GameTypeEnum.BombHangar, SmartFoxManager.gameType);
				Assert.Equal(LanguageScript.Instance.getLanguage("FirstToDestroy"), f.missions.centeredText.text.Text);
				TakeOff(f);
				HangarCollider hangar = Object.FindObjectOfType<HangarCollider>();

				// The bomb's fall is worked out and the hangar stands where it lands.
				Assert.True(Scenes.Wait(() => !f.plane.isAirplaneGrounded(), 1));
				f.screen.BombButtonPress();
				BombTrajectory bomb = Object.FindObjectOfType<BombTrajectory>();
				Vector3 v = bomb.GetComponent<Rigidbody>().velocity;
				// Falling time t solves y0 + v.y·t − 9.81·t²/2 = 6, the top of the 6 m walls
				// centred at height 3. For example, with v.y 0 and a bomb at 66 m, t =
				// √(2·9.81·60)/9.81 ≈ 3.5 s. The hangar is then moved to where the bomb's
				// horizontal velocity carries it in that time.
				float fall = (v.y + Mathf.Sqrt(v.y * v.y + 2 * 9.81f * (bomb.transform.position.y - 6))) / 9.81f;
				hangar.transform.parent.position = new Vector3(bomb.transform.position.x + v.x * fall, 3, bomb.transform.position.z + v.z * fall);
				Room game = Fixture.SmartFox.FindRoom("Dogfight");
				Assert.True(Scenes.Wait(() => game.GetVariable("he1").GetStringValue() == "0", 10));
				Assert.True(Scenes.Wait(() => Chat().Contains(LanguageScript.Instance.getLanguage("HangarBombedBy")), 1));
				// The bombed hangar is switched off within 31 seconds, after the chat has credited
				// the bomber.
				Assert.True(Scenes.Wait(() => !hangar.transform.parent.gameObject.activeSelf, 31));

				Other ginger = new Other("Ginger", "pup", "b", 2);
				// An "rd" command from another player, with d set to true, marks the local road
				// destroyed.
				ginger.Send("rd", o => { o.PutUtfString("n", "road1roads"); o.PutBool("d", true); });
				BreakableRoad road = f.network.roads[0];
				Assert.True(Scenes.Wait(() => road.destroyed, 1));
				Assert.False(road.GetComponent<Collider>().enabled);
				Assert.True(road.center.GetComponent<Collider>().enabled);
				ginger.client.Disconnect();
			}
			finally { Fixture.SmartFox.RoomSettings.Remove("he1"); }
		}

		/// <summary>A room the stand-in makes with these mode variables.</summary>
		void Mode(params object[] settings)
		{
			// Removes the current match room if there is one, then stores each name and value pair
			// in the room settings. With an odd count the last element is ignored: Mode("a", 1,
			// "b") stores only a.
			Room old = Fixture.SmartFox.FindRoom("Dogfight");
			if (old != null) Fixture.SmartFox.RemoveRoom(old);
			for (int i = 0; i + 1 < settings.Length; i += 2) Fixture.SmartFox.RoomSettings[(string)settings[i]] = settings[i + 1];
		}

		[Fact]
		public void AllAgainstAllCreditsTheKillerAndShowsHisKills()
		{
			Mode("dogfightBegins", 0, "carrierBegins", 0);
			try
			{
				Flight f = Join(Flight.Carriers);
				// With dogfightBegins and carrierBegins at 0 the game is all against all, played
				// over the carriers' map with 4 spawns. A player on the same side "a" still shows
				// as an enemy.
				Assert.True(SmartFoxManager.allVsAll);
				Assert.Equal(GameTypeEnum.AllvsAll, SmartFoxManager.gameType);
				Assert.Equal(4, f.holder.spawns.Length);
				Other ginger = new Other("Ginger", "pup", "a", 0);
				ginger.Move(new Vector3(0, 200, 0), 1);
				Assert.True(Scenes.Wait(() => Enemies().Length == 1, 2));
				int kills = Fixture.State.FindByName("Biggles").Kills;
				// An "e" report naming the local id credits him with one kill on the server and in
				// the chat. A "pe" report for a shot parachute counts as a second kill.
				ginger.Send("e", o => o.PutInt("n", SmartFoxManager.Connection.MySelf.Id));
				Assert.True(Scenes.Wait(() => Plain().Contains("Ginger was brought down by Biggles (" + (kills + 1) + " kills)"), 1));
				Assert.Equal(kills + 1, Fixture.State.FindByName("Biggles").Kills);
				ginger.Send("pe", o => o.PutInt("n", SmartFoxManager.Connection.MySelf.Id));
				Assert.True(Scenes.Wait(() => Plain().Contains("Ginger's parachute was shot by Biggles (" + (kills + 2) + " kills)"), 1));
				ginger.client.Disconnect();
			}
			finally { Mode("dogfightBegins", -1, "carrierBegins", -1); }
		}

		[Fact]
		public void BombsSinkTheEnemyCarrierAndWinTheMatch()
		{
			// The enemy carrier starts at life 201 and the own carrier at 500. Changing
			// bombCarriersBegins while the match runs must not change the 4 spawns.
			Mode("bombCarriersBegins", 0, "carrierBegins", 0, "carrierLife0", 500d, "carrierLife1", 201d);
			try
			{
				Flight f = Join(Flight.Carriers);
				Assert.True(SmartFoxManager.bombCarriers);
				Assert.Equal(4, f.holder.spawns.Length);
				Room game = Fixture.SmartFox.FindRoom("Dogfight");
				Fixture.SmartFox.SetRoomVariable(game, "bombCarriersBegins", 1000);
				Scenes.Wait(() => false, 0.5f);
				Assert.Equal(4, f.holder.spawns.Length);

				CarrierMultiplayerMove enemy = f.plane.carriers[1], own = f.plane.carriers[0];
				CarrierMultiplayerParenting enemyDeck = enemy.GetComponentInChildren<CarrierMultiplayerParenting>();
				// A hit on his own carrier leaves carrierLife0 at 500. The same hit on the enemy
				// deck lowers carrierLife1 from 201 to 200 and starts its smoke.
				own.GetComponentInChildren<CarrierMultiplayerParenting>().gotBombed("Biggles", 1);
				enemyDeck.gotBombed("Biggles", 1);
				Assert.True(Scenes.Wait(() => enemy.mySmokes[0].emit, 1));
				Assert.Equal(200d, game.GetVariable("carrierLife1").GetDoubleValue());
				Assert.Equal(500d, game.GetVariable("carrierLife0").GetDoubleValue());
				Assert.True(Scenes.Wait(() => Chat().Contains(LanguageScript.Instance.getLanguage("CarrierBombedBy")), 1));

				// With the enemy at life 1 one more hit sinks it, and the match ends with YouWin.
				Fixture.SmartFox.SetRoomVariable(game, "carrierLife1", 1d);
				Scenes.Wait(() => false, 0.2f);
				enemyDeck.gotBombed("Biggles", 1);
				Assert.True(Scenes.Wait(() => enemy.crashed, 1));
				Assert.True(Scenes.Wait(() => f.screen.displayMenu.gameObject.activeSelf, 6));
				Assert.Equal(LanguageScript.Instance.getLanguage("YouWin"), f.screen.displayMenu.message.Text);
			}
			finally { Mode("bombCarriersBegins", -1, "carrierBegins", -1); }
		}

		[Fact]
		public void APlaneOnTheCarrierCapturesItForItsSide()
		{
			// Both carriers start at 50, which the carrier 0 slider shows as 0.5.
			Mode("carrierBegins", 0, "carrier0", 50d, "carrier1", 50d);
			try
			{
				Flight f = Join(Flight.Carriers);
				Assert.True(f.screen.hudManager.carriersHuds.activeSelf);
				Assert.Equal(LanguageScript.Instance.getLanguage("FirstCaptureCarrier"), f.missions.centeredText.text.Text);
				Scenes.Wait(() => false, 2.2f);
				UISlider bar = GameObject.Find("carrierSlider0").GetComponent<UISlider>();
				Assert.Equal(0.5f, bar.Value, 2);

				// Set down on carrier 0's deck, the plane is held there and the capture runs.
				Transform deck = f.plane.carriers[0].GetComponentInChildren<CarrierMultiplayerParenting>().transform;
				// Placed 7 m above carrier 0's deck with no velocity, the plane is held on that
				// carrier and the capture countdown shows.
				f.Body.position = deck.position + Vector3.up * 7;
				f.Body.velocity = Vector3.zero;
				Assert.True(Scenes.Wait(() => f.plane.countDown.gameObject.activeSelf, 2));
				Assert.Equal(0, f.network.carrierParented);
				Room game = Fixture.SmartFox.FindRoom("Dogfight");
				// The capture raises carrier0 to at least 70, and the slider then drops below
				// 0.33. Holding the carrier ends the match with YouWin.
				Assert.True(Scenes.Wait(() => game.GetVariable("carrier0").GetDoubleValue() >= 70, 12));
				Assert.True(Scenes.Wait(() => bar.Value < 0.33f, 2));
				Assert.True(Scenes.Wait(() => f.screen.displayMenu.gameObject.activeSelf, 12));
				Assert.Equal(LanguageScript.Instance.getLanguage("YouWin"), f.screen.displayMenu.message.Text);
			}
			finally { Mode("carrierBegins", -1, "carrier0", 50d, "carrier1", 50d); }
		}
	}
}
