/*
 * Flies single-player missions end to end: the menu scene is built, the mission's content is built
 * into a Flight by a content builder, and the mission is picked in the list, passed through the
 * hangar and flown until it is won or lost. Rings and Defend create the objects each mission
 * script needs as children of the flight's base game and assign them to the script's fields. Fly
 * logs in, builds the scene and hands over to Pick, which the defence test also calls on its own
 * to fly the same Flight a second time. Progress is read from SmartFoxManager.Instance.maxMission
 * and from the fixture pilot's achievements.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class MissionTests : GameTest
	{
		public MissionTests(GameFixture fixture) : base(fixture) { }

		/// <summary>Mission 1's content: three rings in a row along the take-off and climb, only the first on.</summary>
		static void Rings(Flight f)
		{
			// The mission script gets an AudioSource and its s1 steering child, which is
			// deactivated.
			M1Script mission = Scenes.Child<M1Script>(f.baseGame, "mission");
			mission.gameObject.AddComponent<AudioSource>();
			mission.s1 = Scenes.Child<SeekSteer>(f.baseGame, "s1");
			mission.s1.gameObject.SetActive(false);
			new GameObject("Camera", typeof(Camera)).transform.parent = f.baseGame.transform;
			// The rings lie at z -150, 0 and 150 while climbing from 4 to 100 in height; each is a
			// 60 by 60 by 4 trigger box.
			Vector3[] at = { new Vector3(0, 4, -150), new Vector3(0, 30, 0), new Vector3(0, 100, 150) };
			mission.array = at.Select((p, i) =>
			{
				GameObject ring = new GameObject("ring" + i);
				ring.transform.parent = f.baseGame.transform;
				ring.transform.position = p;
				ring.transform.localScale = new Vector3(60, 60, 4);
				ring.AddComponent<BoxCollider>().isTrigger = true;
				ring.AddComponent<M1Ring>().mission = mission;
				// Only ring 0 starts active; the rings test expects passing one to switch on the
				// next, with ring 1 on and ring 2 still off at first.
				ring.SetActive(i == 0);
				return ring;
			}).ToArray();
		}

		/// <summary>Mission 4's content: the own airport with two hangars, their waypoint, and two attackers.</summary>
		static void Defend(Flight f)
		{
			M4Script mission = Scenes.Child<M4Script>(f.baseGame, "mission");
			GameObject airport = new GameObject("airport");
			airport.transform.parent = f.baseGame.transform;
			// Two hangars, hf1 and hf2, each get a HangarCollider child; the defence test waits
			// for mission.hangars to reach 2.
			for (int i = 1; i <= 2; i++)
			{
				GameObject hangar = new GameObject("hf" + i);
				hangar.transform.parent = airport.transform;
				Scenes.Child<HangarCollider>(hangar, "collider");
			}
			// The airport becomes the scene manager's only named object.
			f.baseGame.GetComponent<BaseSceneManager>().namedObjects = new[] { airport };
			GameObject waypoints = new GameObject("hangarsWaypoint");
			waypoints.transform.parent = f.baseGame.transform;
			new GameObject("wp1").transform.parent = waypoints.transform;
			// An enemy gun and a gun sound object are added under the base game.
			Scenes.Child<GunTrajectory>(f.baseGame, "enemygun");
			new GameObject("gunSound", typeof(AudioSource)).transform.parent = f.baseGame.transform;
			mission.s1 = Attacker(f, "s1");
			mission.s2 = Attacker(f, "s2");
		}

		/// <summary>
		/// Builds an attacker 1500 ahead and 300 up with gravity off, its SeekSteer passed through
		/// Scenes.Wire, and a frontal spline of one point p1 named after the attacker.
		/// </summary>
		static SeekSteer Attacker(Flight f, string name)
		{
			GameObject plane = new GameObject(name, typeof(Rigidbody), typeof(BoxCollider));
			plane.transform.parent = f.baseGame.transform;
			plane.transform.position = new Vector3(0, 300, 1500);
			plane.GetComponent<Rigidbody>().useGravity = false;
			SeekSteer attacker = Scenes.Wire(plane.AddComponent<SeekSteer>());
			attacker.splineFrontal = new GameObject("spline" + name);
			attacker.splineFrontal.transform.parent = f.baseGame.transform;
			new GameObject("p1").transform.parent = attacker.splineFrontal.transform;
			return attacker;
		}

		/// <summary>
		/// Sets the credentials on the shared SmartFoxManager before the menu scene is built, with
		/// the on-screen joystick off.
		/// </summary>
		static void LogIn(string email, string password)
		{
			SmartFoxManager.Instance.displayScreenJoystick = false;
			SmartFoxManager.Instance.email = email;
			SmartFoxManager.Instance.password = password;
		}

		[Fact]
		public void TheMissionListUnlocksUpToTheLastWonAndItsPickLeadsThroughTheHangarIntoTheMission()
		{
			LogIn("biggles@example.com", "camel");
			Menu menu = Scenes.MenuScene();
			Flight f = Flight.Build(Rings, "mission1");
			menu.game.DisplayPanelInMenu("Menu");
			Assert.True(Scenes.Wait(() => menu.Showing("Menu")));
			// LoadList(2) unlocks up to mission 2: the second thumbnail is loaded and the third
			// stays null.
			MissionIntroScript list = Scenes.Panel(menu.Live, "MissionList").GetComponent<MissionIntroScript>();
			list.LoadList(2);
			Assert.True(menu.Showing("MissionList"));
			// missionTextures is private and is read by reflection, so renaming that field breaks
			// this test.
			Texture[] thumbnails = (Texture[])typeof(MissionIntroScript).GetField("missionTextures", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(list);
			Assert.Equal("m2screenshot", thumbnails[1].name);
			Assert.Null(thumbnails[2]);

			// One pick at a time: a second one while the first loads is ignored.
			list.LoadMission(1);
			list.LoadMission(2);
			// Only Mission1 shows, because the second pick came while the first was loading.
			Assert.True(menu.Showing("Mission1"));
			list.LoadList(2);
			// A condition that never holds makes Scenes.Wait just let 3.1 seconds pass, after
			// which a new pick is accepted.
			Scenes.Wait(() => false, 3.1f);
			list.LoadMission(2);
			Assert.True(menu.Showing("Mission2"));

			// Scene 1 opens the hangar with the Airco DH2 and its continue button showing.
			list.LoadSceneNumber(1);
			AirplaneSelectionMenu hangar = Object.FindObjectOfType<AirplaneSelectionMenu>();
			Assert.Equal("Airco DH2", hangar.title.Text);
			Assert.True(hangar.continueButton.gameObject.activeSelf);
			hangar.ContinueButtonPressed();
			// Continuing spawns the airplane; the mission's loading text shows and must go off
			// within a second.
			Assert.NotNull(GameObject.Find("airplane"));
			Assert.True(f.missions.loadingText.enabled);
			Assert.True(Scenes.Wait(() => !f.missions.loadingText.enabled, 1));
		}

		/// <summary>The menu scene, a mission's content in the bundle, and the mission picked and flown.</summary>
		Flight Fly(int number, System.Action<Flight> content)
		{
			LogIn("biggles@example.com", "camel");
			Menu menu = Scenes.MenuScene();
			Flight f = Flight.Build(content, "mission" + number);
			menu.game.DisplayPanelInMenu("Menu");
			return Pick(f, number);
		}

		/// <summary>Once the menu shows, the mission is picked in the list and flown from the single-player hangar.</summary>
		static Flight Pick(Flight f, int number)
		{
			// Pick can run right after a mission ends, so it first waits for the main menu to
			// exist with its Menu panel active.
			Scenes.Wait(() => GameManager.Instance().mainMenu != null && Scenes.Panel(GameManager.Instance().mainMenu, "Menu").activeSelf);
			Scenes.Panel(GameManager.Instance().mainMenu, "MissionList").GetComponent<MissionIntroScript>().LoadSceneNumber(number);
			Object.FindObjectOfType<AirplaneSelectionMenu>().ContinueButtonPressed();
			// After Flight.Live, the flight's character must appear within a second.
			Flight.Live(f);
			Assert.True(Scenes.Wait(() => f.Character != null, 1));
			return f;
		}

		[Fact]
		public void FlyingThroughTheRingsInTheirOrderWinsTheFirstMission()
		{
			Flight f = Fly(1, Rings);
			M1Script mission = f.baseGame.GetComponentInChildren<M1Script>();
			// Full throttle alone is expected to carry the plane through the rings: ring 1 turns
			// on within 15 seconds, and the win sets maxMission to 2 within 30.
			Input.SetAxis("Throttle", 1);
			Assert.True(Scenes.Wait(() => mission.array[1].activeSelf, 15));
			Assert.False(mission.array[2].activeSelf);
			Assert.True(Scenes.Wait(() => SmartFoxManager.Instance.maxMission == 2, 30));
			// Throttle goes back to 0 so later tests do not start at full power.
			Input.SetAxis("Throttle", 0);
			Assert.Equal(LanguageScript.Instance.getLanguage("YouWin"), f.missions.warnings.text.Text);
			Assert.True(Scenes.Wait(() => Fixture.State.FindByName("Biggles").Achievements.Contains(Achievements.MISSION1)));
		}

		[Fact]
		public void DowningBothAttackersWinsTheDefenceAndLosingTheHangarsEndsIt()
		{
			Flight f = Fly(4, Defend);
			M4Script mission = f.baseGame.GetComponentInChildren<M4Script>();
			// Both hangars must be registered before the attack; s2 stays inactive until s1 is
			// down.
			Assert.True(Scenes.Wait(() => mission.hangars.Count == 2, 1));
			Assert.False(mission.s2.gameObject.activeSelf);
			// Passing hitsToDie downs an attacker in a single call.
			mission.s1.gotHit(mission.s1.hitsToDie);
			Assert.True(Scenes.Wait(() => mission.s2.gameObject.activeSelf, 1));
			mission.s2.gotHit(mission.s2.hitsToDie);
			// Winning mission 4 raises maxMission to 5.
			Assert.True(Scenes.Wait(() => SmartFoxManager.Instance.maxMission == 5, 1));
			Assert.True(Scenes.Wait(() => Fixture.State.FindByName("Biggles").Achievements.Contains(Achievements.MISSION4)));

			// Again, and this time the attackers' bombs take both hangars.
			f = Pick(f, 4);
			mission = f.baseGame.GetComponentInChildren<M4Script>();
			Assert.True(Scenes.Wait(() => mission.hangars.Count == 2, 1));
			// The hangars are copied with ToArray before bombing, so the loop does not walk the
			// list while bombing may change it.
			foreach (HangarCollider hangar in mission.hangars.ToArray()) hangar.gotBombed("s1", 1);
			// After both hangars are bombed, the exit menu is expected within 31 seconds with the
			// BaseDestroyed message.
			Assert.True(Scenes.Wait(() => f.screen.displayMenu.gameObject.activeSelf, 31));
			Assert.Equal(LanguageScript.Instance.getLanguage("BaseDestroyed"), f.screen.displayMenu.message.Text);
		}

		[Fact]
		public void RunningOutOfTimeLosesAndRetryOrMenuFollow()
		{
			// The content wraps Rings and sets the countdown to two seconds, so the loss arrives
			// inside the three-second wait.
			Flight f = Fly(1, flight =>
			{
				Rings(flight);
				Scenes.Child<CountDown>(flight.baseGame, "countDown").timeOutInSeconds = 2;
			});
			ExitMenu menu = f.screen.displayMenu;
			Assert.True(Scenes.Wait(() => menu.gameObject.activeSelf, 3));
			Assert.Equal(LanguageScript.Instance.getLanguage("YouLose"), menu.message.Text);
			Assert.Equal(LanguageScript.Instance.getLanguage("Retry"), menu.leftButton.Text);

			// Retry, pressed twice, loads the mission once.
			menu.LeftPressed();
			menu.LeftPressed();
			// Two presses leave only one M1Script in the scene.
			Assert.Single(Object.FindObjectsOfType<M1Script>());
			// The retried mission is taken live again and times out the same way.
			Flight.Live(f);
			menu = f.screen.displayMenu;
			Assert.True(Scenes.Wait(() => menu.gameObject.activeSelf, 3));

			// The right button returns to the menu, removes the mission and restarts the menu
			// music.
			menu.RightPressed();
			Assert.True(Scenes.Wait(() => GameManager.Instance().mainMenu != null && Scenes.Panel(GameManager.Instance().mainMenu, "Menu").activeSelf));
			Assert.Empty(Object.FindObjectsOfType<M1Script>());
			Assert.True(GameManager.Instance().musicSource.isPlaying);
		}
	}
}
