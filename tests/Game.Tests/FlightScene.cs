/*
 * Builds the flight scene in code and returns a Flight that holds the objects the tests work with.
 * Build reuses a GameManager already in the scene if one is found; otherwise it makes an inactive
 * UI root with a MissionManager, a GameManager and a two-model plane list. It then assembles
 * BaseGame while it is inactive and wires the plane, its holder, guns, bombs, camera and HUDs to
 * each other. After that it runs the caller's extra setup, optionally parents BaseGame under a
 * named prefab, and switches BaseGame on last, so no component on it starts before its fields are
 * set. Match and Carriers are extra setup for a multiplayer match. Live finds the same objects
 * again by name once a prefab copy is in the scene.
 */
using System;
using UnityEngine;

namespace Game.Tests
{
	/// <summary>The flight scene: GameManager, MissionManager, then BaseGame with the ground, the bases, the
	/// player's plane and its camera, guns and HUD; and the plane model in GameManager's list.</summary>
	public class Flight
	{
		/// <summary>
		/// Build or Live fills these fields, and the tests reach the scene through them; match
		/// stays null unless Match ran, or Live found a "match" child.
		/// </summary>
		public GameManager game;
		public MissionManager missions;
		public GameObject baseGame;
		public MovingAirplane plane;
		public NetworkAirplane network;
		public SetScreen screen;
		public ShowHideAirplane holder;
		public Transform friendSpawn, enemySpawn;
		public MultiplayerScript match;

		/// <summary>
		/// Null until the plane has made its moving character, and also null if that character is
		/// not a MovingCharacterAirplane; the tests wait for it to turn non-null before flying.
		/// </summary>
		public MovingCharacterAirplane Character { get { return plane.movingCharacter as MovingCharacterAirplane; } }
		/// <summary>
		/// Looked up again on every read; nothing is cached.
		/// </summary>
		public Rigidbody Body { get { return plane.GetComponent<Rigidbody>(); } }

		/// <summary>Builds the scene; a mission's or match's own objects go in through more. Named, BaseGame becomes
		/// that content prefab in the bundle (the menu scene's GameManager and MissionManager then stay).</summary>
		public static Flight Build(Action<Flight> more = null, string prefab = null)
		{
			Scenes.LoadBundle();
			Flight f = new Flight();
			// A GameManager that is already present, such as the menu scene's, is kept with its
			// own MissionManager and plane list, and none of the UI setup below runs.
			GameObject existing = GameObject.Find("GameManager");
			if (existing != null)
			{
				f.game = existing.GetComponent<GameManager>();
				f.missions = f.game.mmanager;
			}
			else
			{
				// Resets the chosen plane type to the enum's first value, whatever an earlier test
				// left there.
				SmartFoxManager.airplaneIndex = (AirplaneType)0;
				GameObject ui = new GameObject("UI");
				// UI stays inactive until GameManager has its MissionManager and plane list, so
				// its components only start once those are in place.
				ui.SetActive(false);
				f.missions = Missions(ui);
				f.game = Scenes.Child<GameManager>(ui, "GameManager");
				f.game.mmanager = f.missions;
				// airplanesAvionesIdToPosition becomes {0, 2}, so list index 1 holds the model for
				// id 2, not id 1.
				Models(f.game, 0, 2);
				ui.SetActive(true);
			}

			f.baseGame = new GameObject("BaseGame");
			// Stays inactive until the end of Build, after the caller's extra setup has run.
			f.baseGame.SetActive(false);
			// The ground slab is 4000 by 4000 and 2 thick, centred at y -1, so its top is at y 0.
			// The two 600 by 1200 runways are centred at y -0.9, so their tops are at y 0.1, and
			// the second one sits 1500 along x.
			Ground(f.baseGame, "ground", "terrain", new Vector3(0, -1, 0), new Vector3(4000, 2, 4000));
			Ground(f.baseGame, "takeoff", "Untagged", new Vector3(0, -0.9f, 0), new Vector3(600, 2, 1200));
			Ground(f.baseGame, "takeoffenemy", "Untagged", new Vector3(1500, -0.9f, 0), new Vector3(600, 2, 1200));
			f.friendSpawn = new GameObject("spawnFriend").transform;
			f.friendSpawn.parent = f.baseGame.transform;
			// At z -250 this point lies inside the first runway, which spans z -600 to 600; the
			// enemy point below is the same spot on the second runway.
			f.friendSpawn.position = new Vector3(0, 1.5f, -250);
			f.enemySpawn = new GameObject("spawnEnemy").transform;
			f.enemySpawn.parent = f.baseGame.transform;
			f.enemySpawn.position = new Vector3(1500, 1.5f, -250);
			// The same BaseSceneManager is later handed to SetScreen as its missionManager.
			BaseSceneManager scene = f.baseGame.AddComponent<BaseSceneManager>();

			GameObject airplane = new GameObject("airplane");
			airplane.transform.parent = f.baseGame.transform;
			airplane.tag = "myself";
			airplane.layer = LayerMask.NameToLayer("myself");
			airplane.AddComponent<Rigidbody>();
			// A 1 by 0.8 by 3 box, longest along z, on the "myself" layer and tag.
			airplane.AddComponent<BoxCollider>().size = new Vector3(1, 0.8f, 3);
			// Underwater, MovingAirplane and NetworkAirplane are created first and then pointed at
			// each other, because each needs the others' references.
			Underwater underwater = Scenes.Wire(airplane.AddComponent<Underwater>());
			f.plane = Scenes.Wire(airplane.AddComponent<MovingAirplane>());
			f.network = Scenes.Wire(airplane.AddComponent<NetworkAirplane>());
			f.plane.underWater = underwater;
			underwater.movingAirplane = f.plane;
			f.plane.network = f.network;
			f.plane.audioSource = new[] { airplane.AddComponent<AudioSource>(), airplane.AddComponent<AudioSource>() };
			// Empty for a single flight; Carriers replaces it with the two carriers' loaders.
			f.plane.carriersLoadOnEnable = new LoadOnEnable[0];
			f.holder = Scenes.Child<ShowHideAirplane>(airplane, "planeHolder");
			f.holder.gameObject.layer = LayerMask.NameToLayer("myself");
			f.holder.airplane = airplane.transform;
			// Order sets the index: 0 is the friendly spawn and 1 is the enemy spawn.
			f.holder.spawns = new[] { f.friendSpawn, f.enemySpawn };
			// The parachuter prefab carries its own gun and bullet prefab, apart from the plane's.
			f.holder.parachuterPre = Scenes.Prefab("parachuter", p =>
			{
				ParachuteMovement chute = Scenes.Wire(p.AddComponent<ParachuteMovement>());
				chute.gun = Scenes.Child<AirplaneGun>(p, "gun");
				chute.gun.bullet = Scenes.Prefab("bullet", b => b.AddComponent<BulletScript>());
				chute.audioSource = new[] { p.AddComponent<AudioSource>() };
				Scenes.Wire(p.AddComponent<AnimationController>());
			});
			// One tank prefab with four audio sources on its engine, a gun, and a shot prefab and
			// a shell prefab for the gun's trajectory.
			f.holder.tankplayer = new[] { Scenes.Prefab("tankplayer", t =>
			{
				TankEngineManager engine = Scenes.Wire(t.AddComponent<TankEngineManager>());
				engine.audioSource = new[] { t.AddComponent<AudioSource>(), t.AddComponent<AudioSource>(), t.AddComponent<AudioSource>(), t.AddComponent<AudioSource>() };
				engine.gun = Scenes.Wire(Scenes.Child<TankGun>(t, "gun"));
				TankGunTrajectory shells = engine.gun.gameObject.AddComponent<TankGunTrajectory>();
				shells.tankFireShot = Scenes.Prefab("tankFireShot", shot => { });
				shells.tankBullet = Scenes.Prefab("tankBullet", b => { b.AddComponent<Rigidbody>(); Scenes.Wire(b.AddComponent<TankBombTrajectory>()); });
			}) };
			f.game.tanks = new[] { Scenes.Prefab("tank", t => { }) };
			f.network.airplayer = f.holder;
			f.network.movingAirplane = f.plane;
			f.network.gameManager = f.game;
			// Set to null explicitly, so no earlier value is carried over.
			f.network.myairplane = null;
			// Parenting targetToFollow to the airplane makes it move with the plane; SetScreen
			// uses it as its target below.
			f.plane.targetToFollow.transform.parent = airplane.transform;
			f.plane.targetToFollow.name = "targetToFollow";

			GameObject gun = new GameObject("gun");
			gun.transform.parent = f.baseGame.transform;
			// The scene-level gun with its own copy of the bullet prefab.
			Scenes.Wire(gun.AddComponent<GunTrajectory>()).bullet = Scenes.Prefab("bullet", b => b.AddComponent<BulletScript>());
			f.plane.bomb = Scenes.Prefab("bomb", b =>
			{
				b.AddComponent<Rigidbody>();
				b.AddComponent<BombTrajectory>().explosion = Scenes.Prefab("explosion", e => e.AddComponent<AudioSource>());
			});
			// A match's plane carries its bomb, held still and harmless until dropped.
			f.holder.bigBombPrefab = Scenes.Prefab("bigBomb", b =>
			{
				b.AddComponent<Rigidbody>().isKinematic = true;
				BombTrajectory bomb = b.AddComponent<BombTrajectory>();
				// Reads f.plane.bomb, which is assigned just above, and reuses that bomb's
				// explosion prefab.
				bomb.explosion = f.plane.bomb.GetComponent<BombTrajectory>().explosion;
				bomb.bombEnabled = false;
			});
			// The bomb camera and the repair bar with its progress bar hang off BaseGame.
			f.plane.bombCamera = Scenes.Child<BombCamera>(f.baseGame, "bombCamera");
			RepairBar repair = Scenes.Child<RepairBar>(f.baseGame, "Reporting");
			repair.bar = Scenes.Child<ProgressBar>(repair.gameObject, "bar");

			// The camera holder gets its Camera and AudioSource at creation; the SetScreen added
			// to it drives the HUD, the menu and the camera target.
			GameObject holder = new GameObject("cameraHolder", typeof(Camera), typeof(AudioSource));
			holder.transform.parent = f.baseGame.transform;
			f.screen = holder.AddComponent<SetScreen>();
			f.screen.missionManager = scene;
			f.screen.movingAirplane = f.plane;
			f.screen.airplayer = f.holder;
			f.screen.target = f.plane.targetToFollow.transform;
			f.screen.hudManager = Scenes.Child<CustomHudManager>(f.baseGame, "guiManager");
			f.screen.hudManager.airplaneHud = Scenes.Child<HudManager>(f.screen.hudManager.gameObject, "airplaneHud");
			// The soldier and tank HUDs go through Hud, so they get both sticks and start off; the
			// plane HUD stays on.
			f.screen.hudManager.personHud = Hud<PersonHudManager>(f.screen.hudManager, "personHud");
			f.screen.hudManager.tankHud = Hud<TankHudManager>(f.screen.hudManager, "tankHud");
			f.screen.hudManager.tankHud.targetGUI.gameObject.AddComponent<MeshRenderer>().sharedMaterial = new Material();
			// The plane's own guiManager object is destroyed and replaced by the scene's HUD
			// manager, so the plane and SetScreen drive the same HUD.
			UnityEngine.Object.DestroyImmediate(f.plane.guiManager.gameObject);
			f.plane.guiManager = f.screen.hudManager.transform;
			f.screen.displayMenu = Scenes.Child<ExitMenu>(f.baseGame, "exitMenu");
			// Hidden at the start; the tests expect it to turn on when the plane dies or crashes.
			f.screen.displayMenu.gameObject.SetActive(false);
			f.screen.bulletLine = Scenes.Child<BulletLine>(holder, "bulletLine");
			f.screen.bulletLine2 = Scenes.Child<BulletLine>(holder, "bulletLine2");
			// SetScreen is wired only after all its fields are set. Its hud, targetGUI and
			// joystickGUI are read right after this, so they must exist by then.
			Scenes.Wire(f.screen);
			GameObject crack = new GameObject("glassShot");
			crack.transform.parent = f.screen.hud;
			// A single glass crack, kept inactive under the HUD.
			crack.SetActive(false);
			f.screen.glassShots = new[] { crack };
			f.screen.targetGUI.AddComponent<MeshRenderer>().sharedMaterial = new Material();
			f.screen.joystickGUI.AddComponent<MeshRenderer>().sharedMaterial = new Material();
			f.plane.screenManager = f.screen;
			// The extra setup runs while BaseGame is still inactive, so anything it adds or
			// changes is in place before any component starts.
			if (more != null) more(f);
			// With a prefab name, BaseGame goes under that prefab's root instead of staying at the
			// scene root.
			if (prefab != null) Scenes.Prefab(prefab, root => f.baseGame.transform.parent = root.transform);
			f.baseGame.SetActive(true);
			return f;
		}

		/// <summary>The match's own objects: the chat feed, the carrier bars, the tutorial, and MultiplayerScript
		/// with its mode descriptions on "match", which the scene switches on once the plane has started.</summary>
		public static void Match(Flight f)
		{
			// The chat window, the level bar and a hidden carrier countdown for the match HUD.
			f.network.chatWindowGO = Scenes.Child<ChatWindow>(f.baseGame, "chatWindow").gameObject;
			LevelBar level = Scenes.Child<LevelBar>(f.baseGame, "Level");
			level.bar = Scenes.Child<ProgressBar>(level.gameObject, "bar");
			f.plane.countDown = Scenes.Child<CarrierCountDown>(f.baseGame, "countDown");
			f.plane.countDown.gameObject.SetActive(false);
			// These names must match the sliderName that Carriers gives carriers 0 and 1.
			Scenes.Child<UISlider>(f.screen.hudManager.gameObject, "carrierSlider0");
			Scenes.Child<UISlider>(f.screen.hudManager.gameObject, "carrierSlider1");
			f.screen.multiplayerTutorial = Scenes.Child<MultiplayerTutorialScript>(f.baseGame, "multiplayerTutorial");
			f.match = Scenes.Child<MultiplayerScript>(f.baseGame, "match");
			// Every mode description is switched off, then the whole match object, which stays off
			// until the scene turns it on.
			foreach (ModeDescription d in f.match.GetComponentsInChildren<ModeDescription>()) d.gameObject.SetActive(false);
			f.match.gameObject.SetActive(false);
		}

		/// <summary>The match's two carriers: each a LoadOnEnable under BaseGame that loads its carrier from the
		/// bundle ("carriers/CarrierRight", ".../CarrierLeft"), and the path it sails along.</summary>
		public static void Carriers(Flight f)
		{
			// Index 0 is the right carrier and index 1 the left one; the deck tag below follows
			// the same order.
			string[] names = { "CarrierRight", "CarrierLeft" };
			f.plane.carriersLoadOnEnable = new LoadOnEnable[2];
			for (int i = 0; i < 2; i++)
			{
				iTweenPath path = new GameObject("path" + names[i]).AddComponent<iTweenPath>();
				path.transform.parent = f.baseGame.transform;
				path.pathName = "path" + names[i];
				// Carrier 0 runs along x 500 and carrier 1 along x 800, both at y 2, with nodes at
				// z -1000, -400, 200 and 800.
				for (int n = 0; n < 4; n++) path.nodes.Add(new Vector3(500 + 300 * i, 2, -1000 + 600 * n));
				// A copy of the loop variable is taken because a for loop shares i across
				// iterations; a lambda run later would otherwise see i equal to 2.
				int id = i;
				Scenes.Prefab(names[i], root =>
				{
					CarrierMultiplayerMove carrier = Scenes.Child<CarrierMultiplayerMove>(root, "carrier");
					carrier.carrierId = id;
					carrier.sliderName = "carrierSlider" + id;
					// The carrier's own slider is removed; sliderName names the HUD slider that
					// Match makes.
					UnityEngine.Object.DestroyImmediate(carrier.slider.gameObject);
					carrier.pathName = "path" + names[id];
					carrier.spawnPosition.localPosition = new Vector3(0, 12, 0);
					carrier.mySmokes = new[] { Scenes.Child<ParticleEmitter>(root, "smoke") };
					carrier.myExplotions = new[] { Scenes.Child<ParticleEmitter>(root, "explosion") };
					carrier.audios = new[] { carrier.myExplotions[0].gameObject.AddComponent<AudioSource>() };
					// A kinematic 30 by 10 by 200 deck, tagged by side, that carries a
					// CarrierMultiplayerParenting for this carrier.
					GameObject deck = new GameObject("deck", typeof(Rigidbody), typeof(BoxCollider));
					deck.transform.parent = carrier.transform;
					deck.transform.localScale = new Vector3(30, 10, 200);
					deck.tag = "carrier" + (id == 0 ? "Right" : "Left");
					deck.GetComponent<Rigidbody>().isKinematic = true;
					deck.AddComponent<CarrierMultiplayerParenting>().carrierMove = carrier;
				});
				LoadOnEnable load = Scenes.Child<LoadOnEnable>(f.baseGame, names[i]);
				load.resource = "carriers/" + names[i];
				// Each loader starts inactive; when it is enabled it loads "carriers/" followed by
				// the carrier's name.
				load.gameObject.SetActive(false);
				f.plane.carriersLoadOnEnable[i] = load;
			}
		}

		/// <summary>The live copy of a content prefab, once loaded.</summary>
		public static Flight Live(Flight f)
		{
			// GameObject.Find only returns active objects, so this must run after the prefab copy
			// is active.
			GameObject airplane = GameObject.Find("airplane");
			f.baseGame = GameObject.Find("BaseGame");
			f.plane = airplane.GetComponent<MovingAirplane>();
			f.network = airplane.GetComponent<NetworkAirplane>();
			f.screen = GameObject.Find("cameraHolder").GetComponent<SetScreen>();
			f.holder = GameObject.Find("planeHolder").GetComponent<ShowHideAirplane>();
			// Transform.Find also finds inactive children, which matters because the match object
			// is kept off; a flight with no match leaves f.match unchanged.
			Transform match = f.baseGame.transform.Find("match");
			if (match != null) f.match = match.GetComponent<MultiplayerScript>();
			return f;
		}

		public static MissionManager Missions(GameObject parent)
		{
			// The MissionManager with its wired warnings and centered text; the tests read
			// warnings.text for messages.
			MissionManager missions = Scenes.Child<MissionManager>(parent, "MissionManager");
			Scenes.Wire(missions.warnings = Scenes.Child<WarningMessages>(missions.gameObject, "warnings"));
			missions.centeredText = Scenes.Child<CenteredText>(missions.gameObject, "centeredText");
			return missions;
		}

		/// <summary>A soldier's or tank's HUD with its two sticks, off until the player becomes one.</summary>
		static T Hud<T>(CustomHudManager huds, string name) where T : Component
		{
			// Through reflection, the HUD gets sticks named leftJoystick and rightJoystick. T must
			// declare public fields with exactly those names, or GetField returns null and the
			// call throws.
			T hud = Scenes.Wire(Scenes.Child<T>(huds.gameObject, name));
			foreach (string stick in new[] { "leftJoystick", "rightJoystick" })
				typeof(T).GetField(stick).SetValue(hud, Scenes.Child<Joystick>(hud.gameObject, stick));
			hud.gameObject.SetActive(false);
			return hud;
		}

		/// <summary>GameManager's plane list: the models of these ids.</summary>
		public static void Models(GameManager game, params int[] ids)
		{
			// All three arrays have one entry per id. With ids {0, 2} the models are "plane0" and
			// "plane2", and both resource strings are empty.
			game.airplanesAvionesIdToPosition = ids;
			game.airplanes = Array.ConvertAll(ids, Model);
			game.airplanesResource = Array.ConvertAll(ids, id => "");
		}

		/// <summary>
		/// Each box is a unit BoxCollider scaled by size, and all of them go on the terrain layer
		/// whatever their tag.
		/// </summary>
		static GameObject Ground(GameObject parent, string name, string tag, Vector3 position, Vector3 size)
		{
			GameObject ground = new GameObject(name);
			ground.transform.parent = parent.transform;
			ground.tag = tag;
			ground.layer = LayerMask.NameToLayer("terrain");
			ground.transform.position = position;
			ground.transform.localScale = size;
			ground.AddComponent<BoxCollider>();
			return ground;
		}

		/// <summary>A plane model: its engine, a solid body, wheels at the four corners, its collider holder with the sounds.</summary>
		public static GameObject Model(int avionid)
		{
			// The prefab "plane" plus the id, with a kinematic body. Its four root audio sources
			// go to the AirplaneSound on the engine's colliders object, and the body material is
			// named "id0-body" for every id.
			return Scenes.Prefab("plane" + avionid, root =>
			{
				root.AddComponent<Rigidbody>().isKinematic = true;
				PropellerManager engine = Scenes.Wire(root.AddComponent<PropellerManager>());
				engine.avionid = avionid;
				Scenes.Wire(engine.colliders.AddComponent<AirplaneSound>()).audioSource = new[] { root.AddComponent<AudioSource>(), root.AddComponent<AudioSource>(), root.AddComponent<AudioSource>(), root.AddComponent<AudioSource>() };
				engine.playerLabel.gameObject.AddComponent<MeshRenderer>();
				GameObject body = new GameObject("body");
				body.transform.parent = root.transform;
				body.AddComponent<MeshRenderer>().material = new Material { name = "id0-body" };
				body.AddComponent<BoxCollider>();
				body.layer = LayerMask.NameToLayer("myself");
				engine.preAirplaneExplosion = Scenes.Prefab("explosion" + avionid, e => Scenes.Wire(e.AddComponent<AirplaneExplosion>()));
				engine.pilotAnimation = Scenes.Child<PilotAnimationController>(root, "pilotAnimation");
				engine.pilotAnimation.prePilot = Scenes.Prefab("pilot", p => p.AddComponent<Animation>());
				engine.pilotAnimation.jumpFromAirplane = "jump";
				engine.propellerSlow = new[] { new GameObject("propellerSlow") };
				engine.propellerFast = new[] { new GameObject("propellerFast") };
				// The front wheels sit at z 1 and the rear ones at z -2, all at x plus or minus 1
				// and 0.8 below the root.
				engine.wheelFR.localPosition = new Vector3(1, -0.8f, 1);
				engine.wheelFL.localPosition = new Vector3(-1, -0.8f, 1);
				engine.wheelBR.localPosition = new Vector3(1, -0.8f, -2);
				engine.wheelBL.localPosition = new Vector3(-1, -0.8f, -2);
			});
		}
	}
}
