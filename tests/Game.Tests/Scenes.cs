/*
 * Builds GameObject hierarchies for tests, in the shape the game's scenes and prefabs hold them,
 * so menu, hangar and cloud code can run against them. Child creates an object with one component
 * and passes it to Wire. Wire reflects over public fields and fills each empty object-typed field
 * with a new child named after that field. It recurses only into game components that declare none
 * of the Unity message methods. MenuScene loads the bundle first. It then builds the managers
 * under an inactive holder, activates the holder, and registers the hangar and menu trees through
 * Prefab, which adds each inactive root to AssetBundle. EnterHangar takes a built Menu through the
 * server list into the live hangar.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Game.Tests
{
	/// <summary>Builds what the game's scenes and scene-like prefabs hold, as the scene files would.</summary>
	public static class Scenes
	{
		/// <summary>
		/// Unity message names. Inert treats a type from the game's assemblies as not inert when
		/// any of these methods is found on it, and Wire then leaves that field null rather than
		/// adding a component whose own code would run.
		/// </summary>
		static readonly string[] messages = { "Awake", "Start", "OnEnable", "Update", "FixedUpdate", "LateUpdate", "OnGUI" };

		/// <summary>A child object holding a component, its empty fields wired.</summary>
		public static T Child<T>(GameObject parent, string name) where T : Component
		{
			// A null parent leaves the new object at the scene root.
			GameObject go = new GameObject(name);
			if (parent != null) go.transform.parent = parent.transform;
			// The component is wired before it is returned, so callers get its public object
			// fields already filled.
			return Wire(go.AddComponent<T>());
		}

		/// <summary>Every empty public field of an object or inert component type gets a child of its own, named after the field.</summary>
		public static T Wire<T>(T component) where T : Component
		{
			// Only public instance fields are visited. Private fields, such as the clouds array of
			// CloudC, have to be set by reflection elsewhere.
			foreach (FieldInfo f in component.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
			{
				// The as-cast gives the value a static type of UnityEngine.Object, so Unity's
				// overloaded != applies and a destroyed object counts as empty and is replaced.
				// Non-object values cast to null and fall through, but no branch below matches
				// them. Readonly fields are never written.
				if (f.GetValue(component) as UnityEngine.Object != null || f.IsInitOnly) continue;
				Type t = f.FieldType;
				// An array of Unity objects gets a zero-length array only when it is null, so
				// loops over it run zero times. An existing array is kept.
				if (t.IsArray && typeof(UnityEngine.Object).IsAssignableFrom(t.GetElementType()) && f.GetValue(component) == null) f.SetValue(component, Array.CreateInstance(t.GetElementType(), 0));
				else if (t == typeof(GameObject)) f.SetValue(component, new GameObject(f.Name).SetParent(component));
				else if (t == typeof(Transform)) f.SetValue(component, new GameObject(f.Name).SetParent(component).transform);
				else if (typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && t != typeof(MonoBehaviour) && Inert(t))
				{
					// Reached only for concrete component types other than MonoBehaviour itself
					// that pass Inert. The component goes on its own child object named after the
					// field.
					Component c = new GameObject(f.Name).SetParent(component).AddComponent(t);
					// A sprite control gets a SpriteText on the same object as its spriteText and
					// is not wired further. Other game types are wired recursively, but Unity's
					// own components are not, since their fields are not the game's to fill.
					if (c is AutoSpriteControlBase) ((AutoSpriteControlBase)c).spriteText = c.gameObject.AddComponent<SpriteText>();
					else if (t.Assembly != typeof(GameObject).Assembly) Wire(c);
					f.SetValue(component, c);
				}
			}
			return component;
		}
		static bool Inert(Type t)
		{
			// Every Unity type counts as inert. A game type is inert only when GetMethod finds
			// none of the message names, public or non-public.
			return t.Assembly == typeof(GameObject).Assembly || !messages.Any(m => t.GetMethod(m, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance) != null);
		}
		/// <summary>
		/// Returns the object so Wire can create, parent and use it in one expression.
		/// </summary>
		static GameObject SetParent(this GameObject go, Component parent) { go.transform.parent = parent.transform; return go; }

		/// <summary>Taps a button, as a touch would.</summary>
		public static void Tap(AutoSpriteControlBase button)
		{
			// Only the tap flag and the event are set; every other pointer field keeps its default
			// value.
			POINTER_INFO tap = new POINTER_INFO { isTap = true, evt = POINTER_INFO.INPUT_EVENT.TAP };
			// Passed by ref, as OnInput requires.
			button.OnInput(ref tap);
		}

		/// <summary>Frames until the condition holds (at most the given seconds of game time).</summary>
		public static bool Wait(Func<bool> condition, float seconds = 5) { return Engine.RunUntil(condition, (int)(seconds / Time.deltaTime) + 1); }

		/// <summary>The main asset bundle, downloaded as the start does.</summary>
		public static void LoadBundle()
		{
			// Starts the game's own download, then waits up to 30 seconds of game time for the
			// bundle. The wait's result is ignored, so a timeout does not fail here.
			AssetDownloader.Instance.BeginDownload();
			Wait(() => SmartFoxManager.wwwMainAssetBundle != null, 30);
		}

		/// <summary>A prefab: the tree is built under an inactive root, then kept out of the scene in the bundle.</summary>
		public static GameObject Prefab(string name, Action<GameObject> build)
		{
			GameObject root = new GameObject(name);
			// The root is made inactive before build runs, so components added under it do not get
			// Awake or OnEnable until a copy is activated.
			root.SetActive(false);
			build(root);
			// Registered under its name, which is the key that the game's code asks the bundle
			// for.
			AssetBundle.Add(name, root);
			return root;
		}

		/// <summary>The menu scene: GameManager with its hangar and models, MissionManager, GUIInit, and the
		/// "preMenus" prefab in the bundle (the menu root with its panels).</summary>
		public static Menu MenuScene()
		{
			// The bundle is loaded before any scene object exists.
			LoadBundle();
			Menu menu = new Menu();
			GameObject holder = new GameObject("Scene");
			// The holder stays inactive while fields are assigned and is activated once at the
			// end, so the managers wake with their references already set.
			holder.SetActive(false);
			MissionManager missions = Flight.Missions(holder);
			menu.game = Child<GameManager>(holder, "GameManager");
			menu.game.mmanager = missions;
			Flight.Models(menu.game, 0, 7, 3, 4, 8, 10, 41, 2, 1, 6, 5, 9, 11, 46);
			// The tank and pilot prefabs are empty roots; only their presence in the bundle is
			// needed.
			menu.game.tanks = new[] { Prefab("tank1", t => { }), Prefab("tank2", t => { }) };
			menu.game.pilot = Prefab("pilot", p => { });
			// The build lambda stores the hangar template in menu.hangar as the prefab is
			// registered.
			menu.game.airplaneSelectionPrefab = Prefab("preHangar", root => menu.hangar = Hangar(root));
			// Replaces Wire's empty array with two null entries.
			Child<GUIInit>(holder, "GUIInit").cameras = new GameObject[2];
			menu.game.facebookRegistration = Child<FacebookRegistration>(holder, "facebook");
			// Everything the managers reference is in place at this point.
			holder.SetActive(true);
			// The menu tree lives only under the inactive prefab root; Menu.Live gives the copy
			// GameManager builds from it.
			Prefab("preMenus", root =>
			{
				GameObject menus = new GameObject("Menus");
				menus.transform.parent = root.transform;
				menu.main = Wire(menus.AddComponent<MainMenu>());
				menus.AddComponent<ScaleMenu>().mainMenu = menu.main;
				// Each panel is created inactive under main.panel, which Wire created. Panel,
				// Showing and DisplayPanelInMenu look panels up by these names.
				foreach (string panel in new[] { "Menu", "ChooseLoginOrRegister", "LoginScreen", "About", "Register", "ServersScreen", "PurchaseSubscription", "PurchasePoints", "MissionList", "Mission1", "Mission2", "Settings", "Graphics", "Keyboard", "Movement", "ProfileEnter", "ProfileSearch", "FriendList", "SquadronEntry", "OrcsAds" })
				{
					GameObject p = new GameObject(panel);
					p.transform.parent = menu.main.panel.transform;
					p.SetActive(false);
				}
				menu.main.updateRequest.SetActive(false);
				Wire(Panel(menu.main, "About").AddComponent<AboutPanel>());
				menu.register = Wire(Panel(menu.main, "Register").AddComponent<FacebookRegisterScript>());
				menu.register.mainMenu = menu.main;
				// The register panel's button list holds only its username field.
				menu.register.buttons = new AutoSpriteControlBase[] { menu.register.usernameTxt };
				Wire(Panel(menu.main, "Graphics").AddComponent<GraphicsMenu>()).panel = menu.main.panel;
				Wire(Panel(menu.main, "Keyboard").AddComponent<KeyboardScreen>()).panel = menu.main.panel;
				GameObject alert = new GameObject("alertPrefab");
				alert.transform.parent = root.transform;
				Wire(alert.AddComponent<AlertScript>());
				ProfileSearch search = Wire(Panel(menu.main, "ProfileSearch").AddComponent<ProfileSearch>());
				search.menu = menu.main;
				search.panel = menu.main.panel;
				search.alertPrefab = alert;
				search.profileItem = Row<ProfileInfoItem>(root);
				search.buttons = new AutoSpriteControlBase[] { search.insertionButton, search.editButton, search.kickButton };
				// Five rank toggles, rank0 to rank4, are placed under the edit panel that Wire
				// created.
				search.rankButtons = new AutoSpriteControlBase[5];
				for (int i = 0; i < 5; i++) search.rankButtons[i] = Child<UIStateToggleBtn>(search.editPanel, "rank" + i);
				ProfileEnter profile = Wire(Panel(menu.main, "ProfileEnter").AddComponent<ProfileEnter>());
				profile.menu = menu.main;
				profile.panel = menu.main.panel;
				profile.profileSearch = search;
				profile.chatItem = ChatRow(root);
				profile.buttons = new[] { profile.insertionButton };
				profile.pilotButtons = new AutoSpriteControlBase[] { profile.sendBt };
				profile.editButtons = new AutoSpriteControlBase[] { profile.sendClanBt };
				FriendList friends = Wire(Panel(menu.main, "FriendList").AddComponent<FriendList>());
				friends.menu = menu.main;
				friends.panel = menu.main.panel;
				friends.profileSearch = search;
				friends.alertPrefab = alert;
				friends.profileItem = Row<FriendInfoItem>(root);
				friends.buttons = new AutoSpriteControlBase[] { friends.acceptBt, friends.rejectBt };
				Wire(Panel(menu.main, "OrcsAds").AddComponent<OrcsAds>()).panel = menu.main.panel;
				MissionIntroScript list = Panel(menu.main, "MissionList").AddComponent<MissionIntroScript>();
				list.myskin = new GUISkin();
				// The skin is assigned before wiring, and the mission list shares the
				// MissionManager built for the holder.
				Wire(list).missionManager = missions;
				ServerList servers = Wire(Panel(menu.main, "ServersScreen").AddComponent<ServerList>());
				servers.menu = menu.main;
				servers.panel = menu.main.panel;
				servers.chatItem = ChatRow(root);
				// Zones 1 and 2 become the listed servers and zone 0 the random choice.
				// EnterHangar presses servers[0], which is zone 1.
				servers.servers = new[] { Zone<ServerInfo>(servers, 1), Zone<ServerInfo>(servers, 2) };
				servers.serverRandom = Zone<ServerRandom>(servers, 0);
				servers.buttons = new AutoSpriteControlBase[] { servers.sendBt };
			});
			return menu;
		}

		/// <summary>A pilot (keyboard and stick, no touch stick) opens the server list, which greets him by his
		/// login, picks the first zone and reaches the hangar of his side.</summary>
		public static AirplaneSelectionMenu EnterHangar(Menu menu, string pilot, string password)
		{
			// With the on-screen stick off, input comes from the keyboard and stick.
			SmartFoxManager.Instance.displayScreenJoystick = false;
			SmartFoxManager.Instance.gamePlayer = pilot;
			SmartFoxManager.Instance.email = pilot + "@example.com";
			SmartFoxManager.Instance.password = password;
			menu.game.DisplayPanelInMenu("ServersScreen");
			// Looks in the live menu copy, not the prefab template, and takes zone 1.
			ServerInfo server = Panel(menu.Live, "ServersScreen").GetComponent<ServerList>().servers[0];
			// Waits up to the default five seconds for a user id other than "0", at least one
			// address, and zone 1 up with a resolved IP. A timeout is not reported here.
			Wait(() => SmartFoxManager.Instance.userId != "0" && SmartFoxManager.Instance.addressList.Count > 0 && !server.serverDown && server.GetIp() != null);
			server.Pressed();
			// Returns null if no hangar has appeared before the wait ends.
			Wait(() => UnityEngine.Object.FindObjectOfType<AirplaneSelectionMenu>() != null);
			return UnityEngine.Object.FindObjectOfType<AirplaneSelectionMenu>();
		}

		/// <summary>A row of the menu chat lists (a template, kept inactive).</summary>
		public static GameObject ChatRow(GameObject root)
		{
			// Same shape as Row, but the row is named chatItem and holds a ChatItem.
			ChatItem row = Child<ChatItem>(root, "chatItem");
			row.gameObject.AddComponent<UIListItemContainer>();
			row.gameObject.SetActive(false);
			return row.gameObject;
		}

		/// <summary>A row template of a list (kept inactive) with its item holder.</summary>
		static GameObject Row<T>(GameObject root) where T : Component
		{
			// The row is named after its component type and kept inactive as a template.
			T item = Child<T>(root, typeof(T).Name);
			item.gameObject.AddComponent<UIListItemContainer>();
			item.gameObject.SetActive(false);
			return item.gameObject;
		}

		static T Zone<T>(ServerList list, int zone) where T : ServerInfo
		{
			// Each zone sits under the panel's serversPanel, which Wire created, and gets its own
			// speed and capacity bars.
			T info = Child<T>(list.serversPanel, "zone" + zone);
			info.zone = zone;
			info.serverList = list;
			info.speed = Child<CapacityScript>(info.gameObject, "speed");
			info.capacity = Child<CapacityScript>(info.gameObject, "capacity");
			return info;
		}

		/// <summary>The hangar: "SelectPlaneBody" with the menu, its labels, buttons, bars and the alert.</summary>
		static AirplaneSelectionMenu Hangar(GameObject root)
		{
			// The menu's own fields, including the bars and cameraHolder, come from Wire and are
			// named after those fields.
			AirplaneSelectionMenu hangar = Child<AirplaneSelectionMenu>(root, "SelectPlaneBody");
			hangar.cameraHolder.name = "hangarCameras";
			// Paired with bars by index, so both arrays must hold the same 14 entries in the same
			// order. For example, bars[5], tankSpeed, gets "speed".
			string[] stats = { "speed", "arm", "man", "bomb", "fuel", "speed", "damage", "man", "distance", "reload", "fuel", "parachute", "weapon", "arm" };
			CharacteristicsBars[] bars = { hangar.speed, hangar.arm, hangar.man, hangar.bomb, hangar.fuel, hangar.tankSpeed, hangar.tankDamage, hangar.tankMan, hangar.tankDistance, hangar.tankReload, hangar.tankFuel, hangar.pilotParachute, hangar.pilotWeapon, hangar.pilotArmament };
			for (int i = 0; i < bars.Length; i++)
			{
				// Each bar is moved into a new row named "row" plus its name, such as
				// rowtankSpeed.
				GameObject row = new GameObject("row" + bars[i].name);
				row.transform.parent = hangar.transform;
				bars[i].transform.parent = row.transform;
				bars[i].characteristic = stats[i];
				bars[i].menu = hangar;
				// The upgrade button calls UpgradePressed on its bar.
				UIButton upgrade = Child<UIButton>(bars[i].gameObject, "upgrade");
				upgrade.scriptWithMethodToInvoke = bars[i];
				upgrade.methodToInvoke = "UpgradePressed";
			}
			hangar.tutorial1.tutorialOrder = 1;
			hangar.tutorial2.tutorialOrder = 2;
			hangar.tutorial3.tutorialOrder = 3;
			// The three tutorials get orders 1 to 3 and start hidden.
			foreach (TutorialScript t in new[] { hangar.tutorial1, hangar.tutorial2, hangar.tutorial3 }) t.gameObject.SetActive(false);
			hangar.airplaneTopRightPaintPanel.SetActive(false);
			// All five button lists share one array instance holding only the continue button, so
			// a change to one is seen through all of them.
			hangar.buttons = hangar.airplaneButtons = hangar.tankButtons = hangar.parachuterButtons = hangar.paintingButtons = new AutoSpriteControlBase[] { hangar.continueButton };
			// The alert template is parented to the prefab root, so it stays inactive.
			hangar.alertPrefab = new GameObject("alert");
			hangar.alertPrefab.transform.parent = root.transform;
			Wire(hangar.alertPrefab.AddComponent<AlertScript>());
			return hangar;
		}

		/// <summary>The cloud layer: CloudC with its serialized clouds, MoveCloudC children with their emitters.</summary>
		public static CloudC Clouds(GameObject parent, TerrainManager terrain, int count)
		{
			CloudC clouds = Child<CloudC>(parent, "clouds");
			clouds.terrainManager = terrain;
			clouds.cloudMaterial = new Material();
			// Each of the count clouds gets its own child object with a particle emitter.
			MoveCloudC[] each = new MoveCloudC[count];
			for (int i = 0; i < count; i++)
			{
				each[i] = Child<MoveCloudC>(clouds.gameObject, "cloud" + i);
				each[i].gameObject.AddComponent<ParticleEmitter>();
			}
			// clouds is private, so Wire cannot reach it and it is set by reflection instead.
			typeof(CloudC).GetField("clouds", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(clouds, each);
			return clouds;
		}

		/// <summary>
		/// Transform.Find with a plain name searches only direct children, so this throws when the
		/// panel does not exist.
		/// </summary>
		public static GameObject Panel(MainMenu main, string name) { return main.panel.transform.Find(name).gameObject; }
	}

	/// <summary>The menu scene's objects; the prefab ones are their templates in the bundle.</summary>
	public class Menu
	{
		/// <summary>
		/// These are the holder's objects, plus the prefab templates.
		/// </summary>
		public GameManager game;
		public MainMenu main;
		public FacebookRegisterScript register;
		public AirplaneSelectionMenu hangar;

		/// <summary>The live menu root, once GameManager has built it.</summary>
		public MainMenu Live { get { return game.mainMenu; } }
		/// <summary>
		/// False while no live menu exists. activeInHierarchy also makes a panel under an inactive
		/// parent count as not showing.
		/// </summary>
		public bool Showing(string panel) { return Live != null && Scenes.Panel(Live, panel).activeInHierarchy; }
	}
}
