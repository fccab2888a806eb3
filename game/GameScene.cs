/*
 * Builds the game's scenes in code: a Loading scene holding only the loading screen, and a Game
 * scene in which BuildGame creates the cars, power-up data, player, truck, road stages and
 * obstacle sets. BuildInterface then lays out the UI panels, and BuildFlow fills the game
 * manager's state machine. The static Panels and s_buttons lists are filled while building and
 * read later by Host. Host uses Panels to report which panels are open, and uses s_buttons,
 * through Tap, to check that a typed command matches a visible button. BuildGame empties both
 * lists first, so each Game build replaces the previous build's entries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using HutongGames.PlayMaker;

/// <summary>
/// The game's scenes as their scene files would hold them: the "Loading" scene and the "Game" scene
/// with the real scripts placed and wired, their inspector data, and the game flow's state machine.
/// Art and sound are blank placeholders.
/// </summary>
public static class GameScene
{
	/// <summary>
	/// Holds the panels created by Panel plus the car viewer's buy window, in creation order;
	/// Host.Screen reports those active in the hierarchy as the open ones.
	/// </summary>
	public static List<GameObject> Panels = new List<GameObject> ();

	/// <summary>Each button the scene places, with the messages a tap on it sends ("object method").</summary>
	static List<KeyValuePair<GameObject, string[]>> s_buttons = new List<KeyValuePair<GameObject, string[]>> ();

	/// <summary>The messages of a button on the screen that sends this one, or null when none does.</summary>
	public static string[] Tap (string target, string message)
	{
		// Scans buttons in the order they were placed and returns the first active one whose list
		// holds the exact string "target message". A button under an inactive panel never matches.
		// For example, Tap("GUIManager", "OnCredits") finds CreditsButton and returns both of its
		// messages, so the caller sends the second one too.
		foreach (KeyValuePair<GameObject, string[]> button in s_buttons) {
			if (button.Key.activeInHierarchy && Array.IndexOf (button.Value, target + " " + message) >= 0) return button.Value;
		}
		// Null tells Host to refuse the command instead of sending anything.
		return null;
	}

	/// <summary>
	/// Root transform of the UI, set at the start of BuildInterface; the top-level panels, the
	/// countdown label and the screen capture hang from it.
	/// </summary>
	static Transform s_root;

	public static void Register ()
	{
		// The Loading builder creates a single object carrying LoadingScreen, and Game is built by
		// BuildGame; Host.Start registers both before loading Loading.
		Engine.RegisterScene ("Loading", () => new GameObject ("LoadingScreen", typeof(LoadingScreen)));
		Engine.RegisterScene ("Game", BuildGame);
	}

	/// <summary>
	/// Creates a GameObject with the given components; a null parent leaves it at the scene root.
	/// Most other helpers here go through it.
	/// </summary>
	static GameObject Make (string name, Transform parent, params Type[] components)
	{
		GameObject go = new GameObject (name, components);
		if (parent != null) go.transform.parent = parent;
		return go;
	}

	/// <summary>
	/// Records the object and its messages so Tap can match commands, then returns the same object
	/// for chaining. Each message's first word must be a GameObject's name, because Host finds the
	/// receiver with GameObject.Find.
	/// </summary>
	static GameObject Button (GameObject go, params string[] messages)
	{
		s_buttons.Add (new KeyValuePair<GameObject, string[]> (go, messages));
		return go;
	}

	static GameObject Button (string name, Transform parent, params string[] messages)
	{
		return Button (Make (name, parent), messages);
	}

	/// <summary>
	/// Sets the local position, which is also the world position for root objects such as the
	/// camera and the truck.
	/// </summary>
	static GameObject At (GameObject go, float x, float y, float z)
	{
		go.transform.localPosition = new Vector3 (x, y, z);
		return go;
	}

	static UILabel Label (string name, Transform parent, string text = "")
	{
		UILabel label = Make (name, parent).AddComponent<UILabel> ();
		label.text = text;
		return label;
	}

	static UISprite Sprite (string name, Transform parent, string spriteName = "")
	{
		UISprite sprite = Make (name, parent).AddComponent<UISprite> ();
		sprite.spriteName = spriteName;
		return sprite;
	}

	/// <summary>
	/// Adds a height tween from 0 up to the widget's current height, lasting half a second, and
	/// leaves it disabled so it does not run until something enables it; a widget 40 high would
	/// grow from 0 to 40.
	/// </summary>
	static T Tweened<T> (T widget) where T : UIWidget
	{
		TweenHeight tween = widget.gameObject.AddComponent<TweenHeight> ();
		tween.from = 0;
		tween.to = widget.height;
		tween.duration = 0.5f;
		tween.enabled = false;
		return widget;
	}

	/// <summary>
	/// Sets the initial visibility before registering the panel. Host counts a panel as open only
	/// while it and all its parents are active, so PageBoosts, created active inside the inactive
	/// GaragePanel, shows only once the garage opens.
	/// </summary>
	static GameObject Panel (string name, Transform parent, bool active)
	{
		GameObject panel = Make (name, parent);
		panel.SetActive (active);
		Panels.Add (panel);
		return panel;
	}

	/// <summary>
	/// centerY lifts the box so its bottom rests on the ground when centerY is half the height, as
	/// with the player's box: 1.5 high, centered at 0.75. Triggers are used for pickups and the
	/// magnet; solid boxes are used for obstacles.
	/// </summary>
	static BoxCollider Box (GameObject go, Vector3 size, float centerY, bool trigger)
	{
		BoxCollider box = go.AddComponent<BoxCollider> ();
		box.size = size;
		box.center = new Vector3 (0, centerY, 0);
		box.isTrigger = trigger;
		return box;
	}

	/// <summary>
	/// Reuses a Rigidbody the object already has (the truck is made with one) and otherwise adds
	/// one; either way it becomes kinematic with gravity off.
	/// </summary>
	static Rigidbody Body (GameObject go)
	{
		Rigidbody body = go.GetComponent<Rigidbody> () ?? go.AddComponent<Rigidbody> ();
		body.isKinematic = true;
		body.useGravity = false;
		return body;
	}

	/// <summary>
	/// Each effect pairs a ParticleSystem with AutoDeactivate, and the value stored by callers is
	/// whatever Engine.ToAsset returns for it.
	/// </summary>
	static GameObject Effect (string name)
	{
		GameObject effect = new GameObject (name, typeof(ParticleSystem), typeof(AutoDeactivate));
		return Engine.ToAsset (effect);
	}

	/// <summary>
	/// A blank clip identified only by its name.
	/// </summary>
	static AudioClip Clip (string name)
	{
		AudioClip clip = new AudioClip ();
		clip.name = name;
		return clip;
	}

	/// <summary>
	/// Unlike Effect, places the particle system as a child in the scene under parent instead of
	/// making an asset.
	/// </summary>
	static ParticleSystem Particles (string name, Transform parent)
	{
		return Make (name, parent).AddComponent<ParticleSystem> ();
	}

	static void BuildGame ()
	{
		// Panels and s_buttons are static and outlive the scene, so they are emptied first;
		// otherwise Tap could match buttons from an earlier build.
		Panels.Clear ();
		s_buttons.Clear ();
		// A single coinPickup effect is shared by the coins of all obstacle sets; sparks goes to
		// the player.
		GameObject coinPickup = Effect ("CoinPickup");
		GameObject sparks = Effect ("Sparks");

		// Cars are added in this order, which is the order that indexes m_cars. Only the Roadster
		// costs nothing and starts unlocked, and each car gets one skin per entry of its skin cost
		// array: three, four and two.
		CarManager carManager = Make ("CarManager", null).AddComponent<CarManager> ();
		carManager.m_cars = new List<Car> ();
		AddCar (carManager, "Roadster", 0, true, new int[] { 0, 500, 800 });
		AddCar (carManager, "Pickup", 5000, false, new int[] { 0, 600, 900, 1200 });
		AddCar (carManager, "Muscle", 12000, false, new int[] { 0, 1000 });

		GameData gameData = Make ("GameData", null).AddComponent<GameData> ();
		// Each power-up has five durations and five amounts, the same count as the five entries of
		// upgradeCosts.
		gameData.powerUpValues = new PowerUp[] {
			MakePowerUp ("Bomb", "bomb", new float[] { 40, 50, 60, 75, 90 }, new int[] { 1, 1, 2, 2, 3 }),
			MakePowerUp ("Nitro", "nitro", new float[] { 8, 9, 10, 11, 12 }, new int[] { 1, 1, 2, 2, 3 }),
			MakePowerUp ("Slowdown", "slow", new float[] { 5, 6, 7, 8, 9 }, new int[] { 1, 1, 2, 2, 3 }),
			MakePowerUp ("Magnet", "magnet", new float[] { 10, 12, 14, 16, 18 }, new int[] { 1, 1, 2, 2, 3 })
		};
		gameData.upgradeCosts = new int[] { 500, 1000, 2000, 4000, 0 };

		// The camera starts at the same spot as CameraMenuPosition, which is set further down.
		GameObject cameraObject = At (Make ("Main Camera", null, typeof(Camera)), 0, 3, -8);
		cameraObject.tag = "MainCamera";

		Make ("Scenery", null);
		PathologicalGames.SpawnPool pool = Make ("PoolScenery", null).AddComponent<PathologicalGames.SpawnPool> ();
		pool.poolName = "Scenery";
		GameObject menuScenery = Make ("MenuScenery", null);
		Make ("Garage", menuScenery.transform).AddComponent<Renderer> ();
		Make ("Title", null, typeof(Rotate));

		// The player's solid collider is 1.5 high and centered at 0.75, so it rests on y = 0.
		// Gravity is off and rotation is frozen, so physics cannot tip the car.
		GameObject player = Make ("Player", null, typeof(Rigidbody), typeof(AudioSource));
		player.tag = "Player";
		Box (player, new Vector3 (2, 1.5f, 4), 0.75f, false);
		player.rigidbody.useGravity = false;
		player.rigidbody.freezeRotation = true;
		CarController car = player.AddComponent<CarController> ();
		car.carManager = carManager;
		car.centerOfMass = At (Make ("CenterOfMass", player.transform), 0, 0.3f, 0).transform;
		car.sparkParticle = sparks;
		car.crashParticle = Effect ("Crash");
		car.wheelDebrisRight = Particles ("WheelDebrisRight", player.transform).gameObject;
		car.wheelDebrisLeft = Particles ("WheelDebrisLeft", player.transform).gameObject;
		car.nitroParticle = Particles ("NitroFlames", player.transform).gameObject;
		car.tunnelVisionParticle = Particles ("TunnelVision", player.transform).gameObject;
		car.coinMagnetParticle = Particles ("MagnetField", player.transform).gameObject;
		// The headstart flames are a plain object rather than a particle system, and they start
		// hidden.
		car.headstartParticle = Make ("HeadstartFlames", player.transform);
		car.headstartParticle.SetActive (false);
		car.go_Magnet = Make ("Magnet", player.transform);
		car.go_Magnet.tag = "Magnet";
		// Box first centers the 14×2×40 trigger at (0, 1, 0); the center is then moved to (0, 1,
		// 10), so along z it spans from 10 behind the car to 30 ahead. The magnet stays inactive
		// until something turns it on.
		Box (car.go_Magnet, new Vector3 (14, 2, 40), 1, true).center = new Vector3 (0, 1, 10);
		car.go_Magnet.SetActive (false);
		// The smoke is not stored on the car; it is handed to GameManager further down.
		ParticleSystem playerSmoke = Particles ("Smoke", player.transform);

		// The truck starts 80 behind the origin in the middle lane; Host reports its gap as the
		// player's z minus the truck's z.
		GameObject truck = At (Make ("Truck", null, typeof(Animation), typeof(Rigidbody)), 0, 0, -80);
		Box (truck, new Vector3 (2.5f, 3, 3), 1.5f, false);
		Body (truck);
		truck.AddComponent<EnemyController> ().hitParticle = Effect ("TruckHit");

		// Material 0, named Road, is the one whose _QOffset vector Host reads to show the bend.
		BendController bend = Make ("BendController", null).AddComponent<BendController> ();
		bend.materials = new Material[] { new Material (), new Material () };
		bend.materials[0].name = "Road";
		bend.materials[1].name = "Roadside";
		bend.skybox = Make ("Skybox", null).transform;
		bend.wantedOffset = new Vector2 (0, -2);

		LevelManager level = Make ("_LevelManager", null).AddComponent<LevelManager> ();
		level.roadParent = Make ("Road", null).transform;
		level.bombImpact = Effect ("BombImpact");
		level.powerUpPrefab = PowerUpPrefab (Effect ("PowerUpPickup"));
		// The start sets come first: one is empty, and the other holds cars, coins and an animated
		// obstacle built from its layout string.
		level.startObstacles = new GameObject[] {
			ObstacleSet ("Start_Empty_", "", coinPickup),
			ObstacleSet ("Start_Cars_", "O0@60 O2@90 C-2@20 C-2@30 C-2@40 G-2@50 D-2@70 A1@100", coinPickup)
		};
		level.stages = new Stage[] {
			MakeStage ("City", 5, 2, new string[] { "CityOpen0", "CityOpen1", "CityMid0", "CityMid1", "CityClose0", "CityClose1" },
				ObstacleSet ("City_A_", "O0@30 O1@30 O-1@80 S2@50 A1@110 C-2@10 C-2@20 C-2@30 C-2@40 C-2@50 P-2@70 D-2@90 G-2@105", coinPickup),
				ObstacleSet ("City_B_", "O-1@20 O0@60 O1@100 S2@90 C-2@15 C-2@25 C-2@35 P-2@45 D-2@60 C-2@80 C-2@95", coinPickup)),
			MakeStage ("Desert", 4, 0, new string[] { "DesertMid0", "DesertMid1" },
				ObstacleSet ("Desert_A_", "O0@40 O-1@90 A2@60 C-2@20 C-2@30 P-2@50 C-2@70 G-2@100", coinPickup),
				ObstacleSet ("Desert_B_", "O1@30 O0@80 S-1@50 C-2@10 C-2@20 D-2@40 P-2@60 C-2@90", coinPickup))
		};
		// Only the first City set gets a SpawnProbability, set to 0.5.
		level.stages[0].obstacles[0].AddComponent<SpawnProbability> ().probability = 0.5f;

		// The UI is built after the cars exist, because the car viewer makes one page indicator
		// per car in m_cars.
		BuildInterface (carManager, car);

		Make ("UnibillController", null, typeof(UnibillController));
		Make ("GoogleMobileAdsController", null, typeof(GoogleMobileAdsController));

		// The PlayMakerFSM is added with the object and before GameManager, and its Fsm is filled
		// last, by BuildFlow.
		GameObject manager = Make ("GameManager", null, typeof(PlayMakerFSM));
		GameManager gameManager = manager.AddComponent<GameManager> ();
		gameManager.carManager = carManager;
		gameManager.player = player;
		gameManager.playerSmoke = playerSmoke;
		gameManager.wheelDebris = Effect ("WheelDebris");
		gameManager.bombExplosion = Effect ("BombExplosion");
		gameManager.menuSong = Clip ("menu-song");
		gameManager.gameSong = Clip ("game-song");
		// The menu view sits at height 3 tilted 10 degrees; the play view sits higher, at 8, and
		// one unit farther back, tilted 25 degrees.
		gameManager.CameraMenuPosition = new Vector3 (0, 3, -8);
		gameManager.CameraMenuRotation = new Vector3 (10, 0, 0);
		gameManager.CameraPlayPosition = new Vector3 (0, 8, -9);
		gameManager.CameraPlayRotation = new Vector3 (25, 0, 0);
		BuildFlow (manager.GetComponent<PlayMakerFSM> ().Fsm);
	}

	static void BuildFlow (Fsm fsm)
	{
		// States given a second argument name a method tied to that state. The three reset states
		// share OnReset, and each leaves on FINISHED to a different state, so the reset state
		// entered decides where play resumes. For example, Score's Button Start Game goes through
		// ResetToIntro to Intro.
		fsm.AddState ("Init");
		fsm.AddState ("MainMenu", "OnEnterMainMenu");
		fsm.AddState ("Options");
		fsm.AddState ("Shop", "OnEnterShop");
		fsm.AddState ("Intro", "OnEnterIntro");
		fsm.AddState ("Play", "OnEnterPlay");
		fsm.AddState ("Pause", "OnEnterPause");
		fsm.AddState ("PauseOptions");
		fsm.AddState ("GameOver", "OnEnterGameOver");
		fsm.AddState ("Score", "OnEnterScore");
		fsm.AddState ("ResetToMenu", "OnReset");
		fsm.AddState ("ResetToIntro", "OnReset");
		fsm.AddState ("ResetToShop", "OnReset");
		// Each transition is source, event, target. The same event can lead elsewhere from
		// different states: Button Home from Shop goes straight to MainMenu, but from Pause or
		// Score it goes through ResetToMenu.
		fsm.AddTransition ("Init", "Setup Finished", "MainMenu");
		fsm.AddTransition ("MainMenu", "Button Start Game", "Intro");
		fsm.AddTransition ("MainMenu", "Button Shop", "Shop");
		fsm.AddTransition ("MainMenu", "Button Options", "Options");
		fsm.AddTransition ("Options", "Button Close", "MainMenu");
		fsm.AddTransition ("Shop", "Button Home", "MainMenu");
		fsm.AddTransition ("Intro", "Intro Finished", "Play");
		fsm.AddTransition ("Play", "Button Pause", "Pause");
		fsm.AddTransition ("Play", "Game Over", "GameOver");
		fsm.AddTransition ("Pause", "Button Resume", "Play");
		fsm.AddTransition ("Pause", "Button Options", "PauseOptions");
		fsm.AddTransition ("Pause", "Button Home", "ResetToMenu");
		fsm.AddTransition ("PauseOptions", "Button Close", "Pause");
		// From GameOver, Continue Game returns to Play, and a second Game Over event moves on to
		// Score.
		fsm.AddTransition ("GameOver", "Continue Game", "Play");
		fsm.AddTransition ("GameOver", "Game Over", "Score");
		fsm.AddTransition ("Score", "Button Start Game", "ResetToIntro");
		fsm.AddTransition ("Score", "Button Home", "ResetToMenu");
		fsm.AddTransition ("Score", "Button Shop", "ResetToShop");
		fsm.AddTransition ("ResetToMenu", "FINISHED", "MainMenu");
		fsm.AddTransition ("ResetToIntro", "FINISHED", "Intro");
		fsm.AddTransition ("ResetToShop", "FINISHED", "Shop");
	}

	static void AddCar (CarManager manager, string name, int cost, bool unlocked, int[] skinCosts)
	{
		// Each skin's first color has red rising and blue falling with the index: skin 0 gets (0,
		// 0.5, 1), and skin 2 gets (0.5, 0.5, 0.5). Only skin 0 starts unlocked.
		Car car = new Car ();
		car.m_name = name;
		car.m_prefab = name;
		car.m_mesh = new Mesh ();
		car.m_mesh.name = name;
		car.m_cost = cost;
		car.m_unlocked = unlocked;
		car.m_skins = new List<Car.Skin> ();
		for (int i = 0; i < skinCosts.Length; i++) {
			Car.Skin skin = new Car.Skin ();
			skin.m_name = name + " skin " + i;
			// A texture name is the car name, an underscore and the index, such as Pickup_3. It is
			// registered under Textures/Cars/ with that name, and Host matches it against the
			// viewer material's texture name.
			skin.m_texture = name + "_" + i;
			skin.m_color1 = new Color (i / 4f, 0.5f, 1 - i / 4f);
			skin.m_color2 = new Color (1, 1, 1);
			skin.m_cost = skinCosts[i];
			skin.m_unlocked = i == 0;
			car.m_skins.Add (skin);
			Texture2D texture = new Texture2D (1, 1);
			texture.name = skin.m_texture;
			Resources.Register ("Textures/Cars/" + skin.m_texture, texture);
		}
		manager.m_cars.Add (car);
		// The prefab, an Animation root with a skinned Body child, is registered under
		// Prefabs/Cars/ plus the car name, the same string stored in m_prefab.
		GameObject prefab = new GameObject (name, typeof(Animation));
		Make ("Body", prefab.transform).AddComponent<SkinnedMeshRenderer> ();
		Resources.Register ("Prefabs/Cars/" + name, Engine.ToAsset (prefab));
	}

	static PowerUp MakePowerUp (string name, string icon, float[] duration, int[] amount)
	{
		PowerUp powerUp = new PowerUp ();
		powerUp.name = name;
		powerUp.iconName = icon;
		// The arrays are stored by reference as given, so the caller's arrays and the power-up
		// share them.
		powerUp.duration = duration;
		powerUp.amount = amount;
		return powerUp;
	}

	static Stage MakeStage (string name, int length, int startEndSceneries, string[] sceneries, params GameObject[] obstacleSets)
	{
		Stage stage = new Stage ();
		stage.name = name;
		stage.length = length;
		stage.startEndSceneries = startEndSceneries;
		// obstacles keeps the params array itself.
		stage.obstacles = obstacleSets;
		stage.scenery = new Transform[sceneries.Length];
		// Each scenery name becomes a root object with a Ground renderer child, and the transform
		// of what Engine.ToAsset returns is stored at the same index as the name.
		for (int i = 0; i < sceneries.Length; i++) {
			GameObject scenery = new GameObject (sceneries[i]);
			Make ("Ground", scenery.transform).AddComponent<Renderer> ();
			stage.scenery[i] = Engine.ToAsset (scenery).transform;
		}
		return stage;
	}

	static GameObject PowerUpPrefab (GameObject particle)
	{
		// A 2×2×2 trigger raised by 1 so it sits on the ground, with a Crate renderer child;
		// Host.Thing stops listing the crate once that renderer is disabled.
		GameObject powerUp = new GameObject ("PowerUp");
		Box (powerUp, new Vector3 (2, 2, 2), 1, true);
		powerUp.AddComponent<PowerUpContainer> ().particle = particle;
		Make ("Crate", powerUp.transform).AddComponent<Renderer> ();
		return Engine.ToAsset (powerUp);
	}

	/// <summary>
	/// An obstacle set 120 long. Each entry is a kind, a lane (-2..2) and a distance: O obstacle,
	/// S static obstacle, A animated obstacle, D destructible, C coin, G golden coin, P spawn point.
	/// </summary>
	static GameObject ObstacleSet (string name, string layout, GameObject coinPickup)
	{
		GameObject set = new GameObject (name);
		int count = 0;
		// Entries are split on spaces with repeats ignored, so an empty layout gives an empty set.
		// In Start_Cars_, the third entry, C-2@20, gives kind C, lane -2 and so x = -6, and z =
		// 20. Its name becomes Start_Cars_C2, because the counter runs over the whole layout, not
		// per kind.
		foreach (string entry in layout.Split (new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)) {
			string[] parts = entry.Substring (1).Split ('@');
			// Lanes are 3 apart; Host.Lane divides by 3 to recover the lane.
			float x = int.Parse (parts[0]) * 3, z = float.Parse (parts[1]);
			string itemName = name + entry[0] + (count++);
			GameObject item;
			switch (entry[0]) {
			case 'O':
				item = Obstacle (itemName, set.transform, "Obstacle");
				item.AddComponent<ObstacleObject> ();
				break;
			case 'S':
				item = Make (itemName, set.transform);
				item.tag = "StaticObstacle";
				Box (item, new Vector3 (2, 2, 4), 1, false);
				break;
			// The animated parent has no collider. Its Rock child carries the Obstacle tag and
			// box, and Host recognises it as animated through the parent's Animated tag.
			case 'A':
				item = Make (itemName, set.transform, typeof(Animation));
				item.tag = "Animated";
				AnimatedObstacleObject animated = item.AddComponent<AnimatedObstacleObject> ();
				animated.animationName = "rockfall";
				animated.distance = 40;
				Obstacle (itemName + "Rock", item.transform, "Obstacle");
				break;
			case 'D':
				item = Make (itemName, set.transform);
				item.tag = "Destructible";
				Box (item, new Vector3 (1.5f, 1.5f, 1.5f), 0.75f, false);
				item.AddComponent<DestructibleObject> ();
				Body (item);
				break;
			case 'P':
				item = Make (itemName, set.transform);
				item.tag = "SpawnPoint";
				break;
			// Any letter not handled above becomes a coin; only G makes it golden, and a golden
			// coin gets an extra Shine renderer.
			default:
				item = Make (itemName, set.transform);
				Box (item, new Vector3 (1.5f, 1.5f, 1.5f), 0.75f, true);
				Coin coin = item.AddComponent<Coin> ();
				coin.pickupParticle = coinPickup;
				coin.golden = entry[0] == 'G';
				Make ("Nut", item.transform).AddComponent<Renderer> ();
				if (coin.golden) Make ("Shine", item.transform).AddComponent<Renderer> ();
				break;
			}
			// Set after the switch, so each kind lands at ground height at its lane and distance.
			item.transform.localPosition = new Vector3 (x, 0, z);
		}
		return Engine.ToAsset (set);
	}

	/// <summary>
	/// A solid 2×2×4 box raised by 1, with a kinematic body and the given tag.
	/// </summary>
	static GameObject Obstacle (string name, Transform parent, string tag)
	{
		GameObject obstacle = Make (name, parent);
		obstacle.tag = tag;
		Box (obstacle, new Vector3 (2, 2, 4), 1, false);
		Body (obstacle);
		return obstacle;
	}

	static void BuildInterface (CarManager carManager, CarController car)
	{
		// Buttons are matched by Tap in the order placed here, and each is tappable only while its
		// whole panel chain is active. At the top level, only TopBar, MainMenu and FrameBorder
		// start active.
		s_root = Make ("UI Root", null).transform;
		GUIManager gui = Make ("GUIManager", s_root).AddComponent<GUIManager> ();
		gui.player = car;

		GameObject topBar = Panel ("TopBar", s_root, true);
		gui.highscoreLabel = Label ("HighscoreLabel", topBar.transform);
		gui.totalCoinsLabel = Label ("TotalCoinsLabel", topBar.transform);

		gui.mainMenu = Panel ("MainMenu", s_root, true);
		gui.mainMenuGarageLabel = Label ("GarageLabel", gui.mainMenu.transform, "Garage");
		gui.mainMenuBuyableShopItemsLabel = Label ("GarageBadgeLabel", gui.mainMenu.transform);
		gui.gameCenterLogin = Sprite ("GameCenterLogin", gui.mainMenu.transform);
		gui.gameCenterLeaderboardLabel = Label ("LeaderboardLabel", gui.mainMenu.transform, "Leaderboard");
		Transform menu = gui.mainMenu.transform;
		// Targets such as GUIManager, GameManager and Title are names of objects created in this
		// scene, so Host's lookup by name reaches them.
		Button ("StartButton", menu, "GUIManager OnStartGame");
		Button ("GarageButton", menu, "GUIManager OnGarage");
		Button ("SettingsButton", menu, "GUIManager OnSettings");
		Button ("RateButton", menu, "GUIManager OnRate");
		Button (gui.gameCenterLogin.gameObject, "GameManager OnGameCenter");
		Button (gui.gameCenterLeaderboardLabel.gameObject, "GameManager OnGameCenter");
		Button ("TitleLeftButton", menu, "Title TurnLeft");
		Button ("TitleRightButton", menu, "Title TurnRight");
		// The quit window is a hidden panel inside MainMenu, so its Yes and No buttons cannot be
		// tapped until it is shown.
		gui.windowQuit = Panel ("WindowQuit", menu, false);
		Label ("QuitLabel", gui.windowQuit.transform, "Quit the game?");
		Button ("QuitYesButton", gui.windowQuit.transform, "GUIManager OnQuitGameYes");
		Button ("QuitNoButton", gui.windowQuit.transform, "GUIManager OnQuitGameNo");
		// The UITest object is its own button: it sends OnTestClick to itself and gets button
		// number 1.
		Button (Make ("UITest", menu), "UITest OnTestClick").AddComponent<UITest> ().m_buttonNumber = 1;

		gui.headsUpDisplay = Panel ("HUD", s_root, false);
		Transform hud = gui.headsUpDisplay.transform;
		Button ("PauseButton", hud, "GUIManager OnPause");
		gui.distanceLabel = Label ("DistanceLabel", hud);
		gui.multiplierLabel = Label ("MultiplierLabel", hud);
		gui.pointsLabel = Label ("PointsLabel", hud);
		gui.gearUpLabel = Tweened (Label ("GearUpLabel", hud, "Gear up!"));
		gui.powerUpInfoLabel = Tweened (Label ("PowerUpInfoLabel", hud));
		gui.powerUpAmountLabel = Label ("PowerUpAmountLabel", hud);
		gui.powerUpAmountLabel.gameObject.AddComponent<UIAnchor> ();
		gui.powerUpTimer = Make ("PowerUpTimer", hud).AddComponent<UISlider> ();
		// The countdown label hangs from the root rather than being a panel, so it never appears
		// in the open list; it starts inactive.
		gui.countdownLabel = Label ("CountdownLabel", s_root);
		gui.countdownLabel.gameObject.SetActive (false);

		// Both control layouts send the same turn and power-up messages. Host picks which power-up
		// image to report by GameData's controlScheme, with 0 meaning this first layout.
		gui.tapControls = Panel ("TapControls", s_root, false);
		Button ("TurnLeftButton", gui.tapControls.transform, "GUIManager OnTurnLeft");
		Button ("TurnRightButton", gui.tapControls.transform, "GUIManager OnTurnRight");
		gui.buttonPowerUp = Button ("ButtonPowerUp", gui.tapControls.transform, "GUIManager OnPowerUp");
		gui.buttonPowerUpImage = Tweened (Sprite ("ButtonPowerUpImage", gui.tapControls.transform)).gameObject;
		gui.tapControlsAlternative = Panel ("TapControlsAlternative", s_root, false);
		Button ("TurnLeftButtonAlternative", gui.tapControlsAlternative.transform, "GUIManager OnTurnLeft");
		Button ("TurnRightButtonAlternative", gui.tapControlsAlternative.transform, "GUIManager OnTurnRight");
		gui.buttonPowerUpAlternative = Button ("ButtonPowerUpAlternative", gui.tapControlsAlternative.transform, "GUIManager OnPowerUp");
		gui.buttonPowerUpAlternativeImage = Tweened (Sprite ("ButtonPowerUpAlternativeImage", gui.tapControlsAlternative.transform)).gameObject;

		gui.pauseMenu = Panel ("PauseMenu", s_root, false);
		Label ("PauseLabel", gui.pauseMenu.transform, "Paused");
		Button ("ResumeButton", gui.pauseMenu.transform, "GUIManager OnResume");
		Button ("PauseHomeButton", gui.pauseMenu.transform, "GUIManager OnHome");
		Button ("PauseSettingsButton", gui.pauseMenu.transform, "GUIManager OnSettings");

		gui.optionsPanel = Panel ("OptionsPanel", s_root, false);
		Transform options = gui.optionsPanel.transform;
		// Each toggle is a button that messages its own object by name, while its onChange
		// delegate calls the matching GUIManager method.
		gui.musicToggle = Button ("MusicToggle", options, "MusicToggle OnClick").AddComponent<UIToggle> ();
		gui.musicToggle.onChange.Add (new EventDelegate (gui, "OnToggleMusic"));
		gui.soundToggle = Button ("SoundToggle", options, "SoundToggle OnClick").AddComponent<UIToggle> ();
		gui.soundToggle.onChange.Add (new EventDelegate (gui, "OnToggleSound"));
		gui.buttonControlsA = Sprite ("ButtonControlsA", options);
		Button (gui.buttonControlsA.gameObject, "GUIManager OnControlA");
		gui.buttonControlsB = Sprite ("ButtonControlsB", options);
		Button (gui.buttonControlsB.gameObject, "GUIManager OnControlB");
		Button ("SwitchControlsButton", options, "GUIManager OnSwitchControls");
		Button ("ResetHighscoreButton", options, "GUIManager OnResetHighscore");
		// This button and CloseCreditsButton each send two messages, first to GUIManager and then
		// to a controller created in BuildGame.
		Button ("CreditsButton", options, "GUIManager OnCredits", "GoogleMobileAdsController OnEnterCredits");
		Button ("CloseButton", options, "GUIManager OnClose");
		gui.controlsASprite = Sprite ("ControlsASprite", options);
		gui.controlsBSprite = Sprite ("ControlsBSprite", options);
		gui.optionsGameCenterButton = Button ("OptionsGameCenterButton", options, "GameManager OnGameCenterLogout");
		gui.optionsGameCenterIcon = Sprite ("OptionsGameCenterIcon", gui.optionsGameCenterButton.transform);
		Label ("SignOutLabel", gui.optionsGameCenterButton.transform, "Sign out");

		gui.scoreScreen = Panel ("ScoreScreen", s_root, false);
		Transform score = gui.scoreScreen.transform;
		Button ("ScoreStartButton", score, "GUIManager OnStartGame");
		Button ("ScoreHomeButton", score, "GUIManager OnHome");
		Button ("ScoreGarageButton", score, "GUIManager OnGarage");
		gui.scoreScreenPointsLabel = Label ("ScorePointsLabel", score);
		gui.scoreScreenDistanceLabel = Label ("ScoreDistanceLabel", score);
		gui.scoreScreenScoreLabel = Label ("ScoreLabel", score);
		gui.scoreScreenHighscoreLabel = Tweened (Label ("ScoreNewHighscoreLabel", score, "New highscore!"));
		gui.scoreScreenTotalPointsLabel = Label ("ScoreTotalPointsLabel", score);
		gui.scoreScreenBestLabel = Label ("ScoreBestLabel", score);

		gui.frameBorder = Panel ("FrameBorder", s_root, true);
		gui.frameBorderTop = Sprite ("FrameBorderTop", gui.frameBorder.transform);
		gui.frameBorderBottom = Sprite ("FrameBorderBottom", gui.frameBorder.transform);

		gui.continueWindow = Panel ("ContinueWindow", s_root, false);
		Transform revive = gui.continueWindow.transform;
		Button ("ReviveButton", revive, "GUIManager OnRevive");
		Button ("DontReviveButton", revive, "GUIManager OnDontRevive");
		gui.creditLabel = Label ("ReviveLeftLabel", revive);
		gui.costLabel = Label ("ReviveCostLabel", revive);
		gui.continueTimer = Tweened (Sprite ("ContinueTimer", revive));
		gui.continueTimerLabel = Tweened (Label ("ContinueTimerLabel", revive));

		gui.creditsScreen = Panel ("CreditsScreen", s_root, false);
		Label ("CreditsLabel", gui.creditsScreen.transform, "Credits");
		Button ("CloseCreditsButton", gui.creditsScreen.transform, "GUIManager OnCloseCredits", "GoogleMobileAdsController OnCloseCredits");
		// The info screen panel is stored in the loadingScreen field.
		gui.loadingScreen = Panel ("InfoScreen", s_root, false);
		gui.infoScreenLabel = Label ("InfoLabel", gui.loadingScreen.transform);
		gui.screenCapture = Make ("ScreenCapture", s_root).AddComponent<UITexture> ();
		gui.screenCapture.gameObject.SetActive (false);

		gui.garagePanel = Panel ("GaragePanel", s_root, false);
		gui.shopCoinsLabel = Label ("ShopCoinsLabel", gui.garagePanel.transform);
		Button ("GarageHomeButton", gui.garagePanel.transform, "GUIManager OnHome");
		Button ("CarsButton", gui.garagePanel.transform, "GUIManager OnCars");
		Button ("BoostsButton", gui.garagePanel.transform, "GUIManager OnBoosts");
		Button ("StoreButton", gui.garagePanel.transform, "GUIManager OnStore");
		// PageCars starts hidden and PageBoosts shown, so opening the garage shows the boosts page
		// first.
		gui.pageCars = Panel ("PageCars", gui.garagePanel.transform, false);
		BuildCarViewer (gui.pageCars.transform, carManager, car);
		gui.pageBoosts = Panel ("PageBoosts", gui.garagePanel.transform, true);
		// Six shop items fill m_shopItems in this order; the four power-up upgrade rows made after
		// them sit on the same page but are kept in no field.
		ShopItem.Type[] types = { ShopItem.Type.Headstart, ShopItem.Type.Revive, ShopItem.Type.Magnet, ShopItem.Type.Nitro, ShopItem.Type.Slowdown, ShopItem.Type.Bomb };
		gui.m_shopItems = new ShopItem[types.Length];
		for (int i = 0; i < types.Length; i++) gui.m_shopItems[i] = MakeShopItem (types[i], gui.pageBoosts.transform);
		foreach (string name in new string[] { "Bomb", "Nitro", "Slowdown", "Magnet" }) MakeShopItemPowerUp (name, gui.pageBoosts.transform);

		gui.pageStore = Panel ("PageStore", gui.garagePanel.transform, false);
		gui.pageStore.AddComponent<UIGrid> ();
		gui.shopRemoveAdsGO = Button ("RemoveAds", gui.pageStore.transform, "UnibillController OnRemoveAds");
		gui.shopRemoveAdsCostLabel = Label ("RemoveAdsCostLabel", gui.shopRemoveAdsGO.transform);
		// Package i+1 takes the amount at index i and sends OnBuyNuts plus its number, so
		// NutPackage2 holds 12000 and sends OnBuyNuts2.
		int[] nuts = { 5000, 12000, 30000 };
		gui.shopNutPackages = new ShopItemNutPackage[nuts.Length];
		for (int i = 0; i < nuts.Length; i++) {
			ShopItemNutPackage package = Button ("NutPackage" + (i + 1), gui.pageStore.transform, "UnibillController OnBuyNuts" + (i + 1)).AddComponent<ShopItemNutPackage> ();
			package.nutAmount = nuts[i];
			package.icon = Sprite ("NutPackage" + (i + 1) + "Icon", package.transform, "nuts" + (i + 1));
			package.nameLabel = Label ("NutPackage" + (i + 1) + "Name", package.transform, "Nut package " + (i + 1));
			package.amountLabel = Label ("NutPackage" + (i + 1) + "Amount", package.transform);
			package.costLabel = Label ("NutPackage" + (i + 1) + "Cost", package.transform);
			gui.shopNutPackages[i] = package;
		}
		Button ("RestoreButton", gui.pageStore.transform, "UnibillController OnRestorePurchases");
	}

	static void BuildCarViewer (Transform page, CarManager carManager, CarController car)
	{
		// The viewer's child MeshFilter is what Host compares with each car's m_mesh to tell which
		// car is shown.
		CarViewer viewer = Make ("CarViewer", page).AddComponent<CarViewer> ();
		Make ("CarModel", viewer.transform).AddComponent<MeshFilter> ();
		viewer.carManager = carManager;
		viewer.carController = car;
		Button ("NextCarButton", page, "CarViewer NextCar");
		Button ("PreviousCarButton", page, "CarViewer PreviousCar");
		Button ("SelectCarButton", page, "CarViewer SelectCar");
		viewer.m_carMaterial = new Material ();
		viewer.m_carMaterial.name = "Car";
		viewer.gridColorToggles = Make ("ColorToggles", page).AddComponent<UIGrid> ();
		// Four color toggles are made whatever a car's skin count. Each is a button named
		// ColorToggle0 to ColorToggle3 that messages itself, and each calls the viewer's
		// OnChangeSkin when it changes.
		for (int i = 0; i < 4; i++) {
			UIToggle toggle = Button ("ColorToggle" + i, viewer.gridColorToggles.transform, "ColorToggle" + i + " OnClick").AddComponent<UIToggle> ();
			toggle.onChange.Add (new EventDelegate (viewer, "OnChangeSkin"));
			Sprite ("Color1", toggle.transform);
			Sprite ("Color2", toggle.transform);
		}
		viewer.gridPageIndicator = Make ("PageIndicators", page).AddComponent<UIGrid> ();
		// One page indicator per car, so m_cars must be filled before this runs.
		for (int i = 0; i < carManager.m_cars.Count; i++) Sprite ("PageIndicator" + i, viewer.gridPageIndicator.transform, "dot");
		viewer.labelSelect = Label ("CarSelectLabel", page);
		viewer.labelCost = Label ("CarCostLabel", page);
		viewer.windowBuy = Make ("WindowBuy", page).AddComponent<UIWidget> ();
		// Listed in Panels directly, without Panel's SetActive call, so it keeps the active state
		// it was created with.
		Panels.Add (viewer.windowBuy.gameObject);
		viewer.labelBuyHeadline = Label ("BuyHeadlineLabel", viewer.windowBuy.transform);
		viewer.labelBuyMessage = Label ("BuyMessageLabel", viewer.windowBuy.transform);
		Button ("BuyButton", viewer.windowBuy.transform, "CarViewer OnBuy");
		Button ("CancelButton", viewer.windowBuy.transform, "CarViewer OnCancel");
	}

	static ShopItem MakeShopItem (ShopItem.Type type, Transform page)
	{
		// Names start with ShopItem plus the type, such as ShopItemRevive, which is also the
		// target of the item's own Open, Buy and Deselect messages. The icon sprite is the type in
		// lower case, such as revive.
		string prefix = "ShopItem" + type;
		ShopItem item = Make (prefix, page).AddComponent<ShopItem> ();
		item.type = type;
		item.icon = Sprite (prefix + "Icon", item.transform, type.ToString ().ToLower ()).gameObject;
		item.buttonOpen = Button (prefix + "Open", item.transform, prefix + " OnSelect");
		item.buttonBuy = Button (prefix + "Buy", item.transform, prefix + " OnBuy").AddComponent<UIButton> ();
		item.name = Label (prefix + "Name", item.transform, type.ToString ());
		item.amount = Label (prefix + "Amount", item.transform);
		item.duration = Label (prefix + "Duration", item.transform);
		item.cost = Label (prefix + "Cost", item.transform);
		// Only Headstart and Revive get description text, and the description label doubles as a
		// button that sends OnDeselect.
		item.description = Label (prefix + "Description", item.transform, type == ShopItem.Type.Headstart ? "Start with a boost" : type == ShopItem.Type.Revive ? "Drive on after a crash" : "");
		Button (item.description.gameObject, prefix + " OnDeselect");
		item.level = Make (prefix + "Level", item.transform).AddComponent<UISlider> ();
		Tweened (Sprite (prefix + "Background", item.transform));
		return item;
	}

	static void MakeShopItemPowerUp (string name, Transform page)
	{
		string prefix = "PowerUp" + name;
		ShopItemPowerUp item = Make (prefix, page).AddComponent<ShopItemPowerUp> ();
		item.icon = Sprite (prefix + "Icon", item.transform, name.ToLower ());
		item.name = Label (prefix + "Name", item.transform, name);
		item.amount = Label (prefix + "Amount", item.transform);
		item.duration = Label (prefix + "Duration", item.transform);
		item.cost = Label (prefix + "Cost", item.transform);
		item.level = Make (prefix + "Level", item.transform).AddComponent<UISlider> ();
		// The upgrade sprite, named Upgrade plus the power-up name, doubles as a button that sends
		// OnClick to itself and carries a ShopItemButton.
		item.buttonUpgrade = Sprite ("Upgrade" + name, item.transform, "button").gameObject;
		Button (item.buttonUpgrade, "Upgrade" + name + " OnClick").AddComponent<ShopItemButton> ();
		Label ("Upgrade" + name + "Label", item.buttonUpgrade.transform, "Upgrade");
	}
}
