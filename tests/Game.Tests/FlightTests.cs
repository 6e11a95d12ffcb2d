/*
 * xUnit tests that fly the built scene by setting input axes, keys and touches, wait in game time
 * with Scenes.Wait, and then check the plane's transform, body and game state. Airborne is the
 * shared start: it builds the flight, holds full throttle until the plane is above y 30 or 30
 * seconds pass, then lets go. Target places a 6-unit TankCollider box to shoot or bomb. Each test
 * starts from the state that GameTest resets.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class FlightTests : GameTest
	{
		public FlightTests(GameFixture fixture) : base(fixture) { }

		/// <summary>
		/// Scenes.Wait is given a condition that never holds, so it always waits the full time. The
		/// axis is then set back to 0, so later steps start with no input held.
		/// </summary>
		static void Hold(string axis, float value, float seconds)
		{
			Input.SetAxis(axis, value);
			Scenes.Wait(() => false, seconds);
			Input.SetAxis(axis, 0);
		}

		[Fact]
		public void ThePlaneStandsOnTheRunwayTakesOffClimbsTurnsAndLandsOnItsBrakes()
		{
			// The on-screen stick is off for this flight; only the touch test turns it on.
			SmartFoxManager.Instance.displayScreenJoystick = false;
			Flight f = Flight.Build();
			Assert.True(Scenes.Wait(() => f.Character != null, 1));
			// Three more seconds let the plane settle before its start position and rest speed are
			// read.
			Scenes.Wait(() => false, 3);
			Vector3 start = f.plane.transform.position;
			Assert.True(f.plane.isAirplaneGrounded());
			Assert.True(f.Body.velocity.magnitude < 1);

			Input.SetAxis("Throttle", 1);
			// Within 20 seconds the plane must be 10 units higher and at least 100 units further
			// along +z.
			Assert.True(Scenes.Wait(() => f.plane.transform.position.y > start.y + 10, 20));
			Assert.False(f.plane.isAirplaneGrounded());
			Assert.True(f.plane.transform.position.z - start.z > 100);
			// At speed the fast blades show in place of the slow ones.
			PropellerManager engine = (PropellerManager)f.Character.rotor;
			Assert.True(engine.propellerFast[0].activeSelf);
			Assert.False(engine.propellerSlow[0].activeSelf);
			Assert.NotEqual(Quaternion.identity, f.Character.speedText.transform.localRotation);
			Assert.NotEqual(Quaternion.identity, f.Character.heightText.transform.localRotation);
			float climb = f.Body.velocity.y;
			// Vertical -1 held for 0.3 seconds must add more than 5 to the upward speed.
			Hold("Vertical", -1, 0.3f);
			Assert.True(f.Body.velocity.y > climb + 5);
			Hold("Horizontal", 1, 0.3f);
			Hold("Horizontal", -1, 0.3f);
			Scenes.Wait(() => false, 2);
			// A right turn and an equal left turn must leave a net right turn. eulerAngles.y runs
			// from 0 to 360, so a net left turn would read near 360 and fail.
			Assert.InRange(f.plane.transform.eulerAngles.y, 1, 90);

			Input.SetAxis("Throttle", -1);
			// Reverse throttle brings the plane down until it is grounded, with 60 seconds
			// allowed; holding "x" must then bring its horizontal speed under 0.1 within 5
			// seconds.
			Assert.True(Scenes.Wait(() => f.plane.isAirplaneGrounded(), 60));
			Input.SetKey("x", true);
			Assert.True(Scenes.Wait(() => new Vector2(f.Body.velocity.x, f.Body.velocity.z).magnitude < 0.1f, 5));
			Input.SetKey("x", false);
			Input.SetAxis("Throttle", 0);
			Assert.False(f.Character.isRealCrash());
		}

		/// <summary>A tank target of the mission: it burns under fire and goes when bombed.</summary>
		static TankCollider Target(Flight f, Vector3 at)
		{
			GameObject tank = new GameObject("enemyTank", typeof(BoxCollider), typeof(ParticleEmitter));
			tank.transform.parent = f.baseGame.transform;
			tank.transform.position = at;
			// With a unit collider scaled by 6 and placed at y 1, the box's top is at y 4, which
			// the bomb test aims for.
			tank.transform.localScale = new Vector3(6, 6, 6);
			return tank.AddComponent<TankCollider>();
		}

		static Flight Airborne()
		{
			SmartFoxManager.Instance.displayScreenJoystick = false;
			Flight f = Flight.Build();
			Scenes.Wait(() => f.Character != null, 1);
			Input.SetAxis("Throttle", 1);
			Scenes.Wait(() => f.plane.transform.position.y > 30, 30);
			Input.SetAxis("Throttle", 0);
			return f;
		}

		[Fact]
		public void TheTouchStickSteersThePlane()
		{
			bool shown = SmartFoxManager.Instance.displayScreenJoystick;
			// The earlier value is kept and put back in finally, so later tests see the value this
			// test found.
			SmartFoxManager.Instance.displayScreenJoystick = true;
			try
			{
				// The cockpit's stick on the UI layer, which only the UI camera renders.
				Joystick stick = null;
				Flight f = Flight.Build(m =>
				{
					stick = Scenes.Child<Joystick>(m.screen.hudManager.airplaneHud.gameObject, "leftJoystick");
					// Removing the stick's own camera leaves it to the UI camera that is
					// registered with UIManager below.
					Object.DestroyImmediate(stick.myCamera.gameObject);
					stick.gameObject.AddComponent<PackedSprite>();
					stick.gameObject.layer = LayerMask.NameToLayer("UI");
					m.screen.hudManager.airplaneHud.leftJoystick = m.plane.leftJoystick = stick;
				});
				Scenes.Wait(() => f.Character != null, 1);
				Camera ui = new GameObject("uiCamera").AddComponent<Camera>();
				// The culling mask holds only the UI layer's bit, and the camera sits 10 units in
				// front of the stick, on the -z side.
				ui.cullingMask = 1 << LayerMask.NameToLayer("UI");
				ui.transform.position = stick.transform.position - Vector3.forward * 10;
				UIManager.instance.uiCameras = new[] { new EZCameraSettings { camera = ui } };
				Input.SetAxis("Throttle", 1);
				Assert.True(Scenes.Wait(() => f.plane.transform.position.y > 30, 30));
				Input.SetAxis("Throttle", 0);

				// A finger set on the stick's middle and drawn to its right edge turns the plane right.
				Vector2 middle = (Vector2)ui.WorldToScreenPoint(stick.transform.position) + new Vector2(32, 32);
				Input.touches = new[] { new Touch { position = middle, phase = TouchPhase.Began } };
				// One frame with only the Began touch lets the press register before the finger
				// moves.
				Engine.Frame();
				Input.touches = new[] { new Touch { position = middle + new Vector2(64, 0), phase = TouchPhase.Moved } };
				// The heading is read once the drag has started, and the turn is measured from it.
				float heading = f.plane.transform.eulerAngles.y;
				Scenes.Wait(() => false, 1);
				Assert.True(stick.position.x > 0.5f);
				Input.touches = new Touch[0];
				Scenes.Wait(() => false, 2);
				// DeltaAngle is signed, so only a right turn of 5 to 120 degrees passes.
				Assert.InRange(Mathf.DeltaAngle(heading, f.plane.transform.eulerAngles.y), 5, 120);

				// A stick whose camera the scene names answers a finger alike.
				Joystick named = Scenes.Child<Joystick>(f.screen.hudManager.airplaneHud.gameObject, "rightJoystick");
				named.myCamera = ui;
				named.gameObject.AddComponent<PackedSprite>();
				named.gameObject.layer = LayerMask.NameToLayer("UI");
				// The second stick is set 50 units to the right, so its touch area does not
				// overlap the first stick's.
				named.transform.position = stick.transform.position + Vector3.right * 50;
				Engine.Frame();
				Vector2 at = (Vector2)ui.WorldToScreenPoint(named.transform.position) + new Vector2(32, 32);
				Input.touches = new[] { new Touch { position = at, phase = TouchPhase.Began } };
				Engine.Frame();
				Input.touches = new[] { new Touch { position = at + new Vector2(64, 0), phase = TouchPhase.Moved } };
				Scenes.Wait(() => false, 0.2f);
				Assert.True(named.position.x > 0.5f);
			}
			finally
			{
				Input.touches = new Touch[0];
				SmartFoxManager.Instance.displayScreenJoystick = shown;
			}
		}

		[Fact]
		public void TheGunsHitWhatIsAhead()
		{
			Flight f = Airborne();
			// The target sits 60 units along the plane's current forward direction.
			TankCollider target = Target(f, f.plane.transform.position + f.plane.transform.forward * 60);
			Input.SetKey("space", true);
			Assert.True(Scenes.Wait(() => target.destroyed, 1));
			Input.SetKey("space", false);
			// The burning target's particle emitter must be emitting.
			Assert.True(target.GetComponent<ParticleEmitter>().emit);
		}

		[Fact]
		public void ABombFallsOnWhatIsBelowAndThenThereAreNoMore()
		{
			Flight f = Airborne();
			Assert.Equal(1, f.plane.numberOfBombs);
			f.screen.BombButtonPress();
			Assert.Equal(0, f.plane.numberOfBombs);
			BombTrajectory bomb = Object.FindObjectOfType<BombTrajectory>();
			Vector3 v = bomb.GetComponent<Rigidbody>().velocity;
			// Solves y0 + v.y t - 9.81 t²/2 = 4, the target's top, for the later root. For
			// example, with v.y 0 and y0 34, t = sqrt(2·9.81·30)/9.81 ≈ 2.47 s, and the target
			// goes where the bomb's horizontal speed carries it in that time.
			float fall = (v.y + Mathf.Sqrt(v.y * v.y + 2 * 9.81f * (bomb.transform.position.y - 4))) / 9.81f;
			TankCollider target = Target(f, new Vector3(bomb.transform.position.x + v.x * fall, 1, bomb.transform.position.z + v.z * fall));
			Assert.True(Scenes.Wait(() => target.destroyed, 10));
			// Once destroyed, the target must also be removed within 31 seconds; Unity's null
			// check is true for a destroyed object.
			Assert.True(Scenes.Wait(() => target == null, 31));
			f.screen.BombButtonPress();
			Assert.Equal(LanguageScript.Instance.getLanguage("OutOfBombs"), f.missions.warnings.text.Text);
		}

		[Fact]
		public void HitsCountAfterTheSpawnImmunityAndTheLastOneEndsTheFlightAsAFastLandingDoes()
		{
			SmartFoxManager.Instance.displayScreenJoystick = false;
			Flight f = Flight.Build();
			Scenes.Wait(() => f.Character != null, 1);
			// A hit taken right after spawning must leave hitNumber at its starting value.
			f.screen.gotHit(3, "-1", "", "");
			Assert.Equal(SmartFoxManager.hitNumber, f.Character.hitNumber);
			// Five seconds pass before the tank is set up, so its hits come after the immunity.
			Scenes.Wait(() => false, 5);
			// A shooting enemy tank behind him turns its cannon to the plane and hits it.
			TankCollider tank = Target(f, f.plane.transform.position - new Vector3(0, 0, 80));
			TankRotate aim = tank.gameObject.AddComponent<TankRotate>();
			aim.tankc = tank;
			aim.canon = new GameObject("canon").transform;
			aim.canon.parent = tank.transform;
			aim.canon.position = tank.transform.position + Vector3.up * 4;
			aim.bullet = Scenes.Child<GunTrajectory>(tank.gameObject, "enemygun");
			aim.bullet.bullet = Scenes.Prefab("bullet", b => b.AddComponent<BulletScript>());
			Assert.True(Scenes.Wait(() => f.Character.hitNumber == SmartFoxManager.hitNumber - 1, 2));
			f.screen.gotHit(3, "-1", "", "");
			// The tank's one hit plus the three from gotHit leaves hitNumber 4 below the start.
			Assert.Equal(SmartFoxManager.hitNumber - 4, f.Character.hitNumber);
			Assert.False(f.screen.displayMenu.gameObject.activeSelf);
			Assert.True(f.screen.hud.GetComponentsInChildren<Transform>(true).Length > 2);
			while (!f.plane.isDead()) f.screen.gotHit(3, "-1", "", "");
			Assert.True(f.screen.displayMenu.gameObject.activeSelf);
			Assert.Equal(LanguageScript.Instance.getLanguage("Retry"), f.screen.displayMenu.leftButton.Text);

			// Flown into the ground, the plane crashes.
			UnityEngine.SceneManagement.SceneManager.LoadScene("Test");
			f = Airborne();
			Hold("Vertical", 1, 8);
			Assert.True(f.Character.isRealCrash());
			Assert.Equal(LanguageScript.Instance.getLanguage("Crashed"), f.screen.displayMenu.message.Text);
		}

		[Fact]
		public void APlaneLeftOnTheWaterSinks()
		{
			SmartFoxManager.Instance.displayScreenJoystick = false;
			Flight f = Flight.Build();
			Assert.True(Scenes.Wait(() => f.Character != null, 1));
			// The mission Retry loads again, left empty here.
			Scenes.Prefab("mission0", root => { });
			// A 400 by 100 by 400 trigger box on the Water layer, centred on the plane, so the
			// plane starts inside it.
			GameObject lake = new GameObject("lake");
			lake.layer = LayerMask.NameToLayer("Water");
			lake.transform.position = f.plane.transform.position;
			lake.AddComponent<BoxCollider>().size = new Vector3(400, 100, 400);
			lake.GetComponent<BoxCollider>().isTrigger = true;
			Assert.True(Scenes.Wait(() => f.missions.warnings.text.Text == LanguageScript.Instance.getLanguage("OnWater"), 1));
			Assert.False(f.Character.isRealCrash());
			// The plane is not a crash at first; within 8 seconds it must either have crashed or
			// its character must be gone.
			Assert.True(Scenes.Wait(() => f.Character == null || f.Character.isRealCrash(), 8));
		}

		[Fact]
		public void StoppedOnTheOwnBaseThePlaneGetsItsBombsBack()
		{
			Flight f = Airborne();
			f.screen.BombButtonPress();
			Assert.Equal(0, f.plane.numberOfBombs);
			Input.SetAxis("Throttle", -1);
			// The plane lands and brakes to a stop after the drop, and within 10 seconds it must
			// have its single bomb again.
			Assert.True(Scenes.Wait(() => f.plane.isAirplaneGrounded(), 60));
			Input.SetAxis("Throttle", 0);
			Input.SetKey("x", true);
			Assert.True(Scenes.Wait(() => f.plane.numberOfBombs == 1, 10));
			Input.SetKey("x", false);
		}
	}
}
