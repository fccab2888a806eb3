/*
 * Drives the game from text. Start registers the scenes, loads Loading and runs three frames'
 * worth of time. Each Execute line then either reports the screen, waits, presses a key and runs a
 * frame, or taps a button. A tap is allowed only when GameScene.Tap finds a visible button sending
 * that message; each of that button's messages is then sent by GameObject name. Screen turns game
 * state, open panels, enabled labels, road contents and the car choice into lines of text.
 */
using System;
using System.Globalization;
using System.Text;
using UnityEngine;

/// <summary>
/// Does Unity's part for the game: loads the scenes, runs frames, turns typed commands into the
/// taps and keys a player gives, and prints what the screen shows.
/// </summary>
public static class Host
{
	public static void Start ()
	{
		GameScene.Register ();
		Engine.LoadLevel ("Loading");
		Engine.Run (Engine.FrameTime * 3);
	}

	public static string Execute (string line)
	{
		// Splits into at most two words, so everything after the first space stays together as the
		// argument.
		string[] words = line.Trim ().Split (new char[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0) return "";
		// show is tested before the length check so it works alone; any other single word gets the
		// usage text.
		if (words[0] == "show") return Screen ();
		if (words.Length < 2) return "commands: <object> <method>, key <KeyCode>, wait <seconds>, show";
		if (words[0] == "wait") {
			float seconds;
			// The invariant culture makes "2.5" parse the same whatever the machine's locale.
			if (!float.TryParse (words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds)) return "wait takes seconds, such as: wait 2.5";
			Engine.Run (seconds);
			return "";
		}
		if (words[0] == "key") {
			KeyCode key;
			if (!Enum.TryParse (words[1], out key)) return "no key named " + words[1];
			Input.PressKey (key);
			Engine.Frame ();
			return "";
		}
		// For example, "GUIManager OnStartGame" works while MainMenu or ScoreScreen is open, and
		// it sends OnStartGame to the object named GUIManager.
		string[] messages = GameScene.Tap (words[0], words[1]);
		if (messages == null) return "no button on the screen sends " + words[1] + " to " + words[0];
		foreach (string message in messages) {
			string[] parts = message.Split (' ');
			GameObject.Find (parts[0]).SendMessage (parts[1]);
		}
		return "";
	}

	public static string Screen ()
	{
		StringBuilder screen = new StringBuilder ();
		string lane = "-";
		if (GameManager.Instance != null && GameManager.Instance.player != null) lane = Lane (GameManager.Instance.player.transform.position).ToString ();
		screen.AppendLine ("state: " + GameManager.currentState);
		screen.AppendLine ("miles: " + GameManager.miles.ToString ("0.00", CultureInfo.InvariantCulture) + "  speed: " + GameManager.speed.ToString ("0.0", CultureInfo.InvariantCulture) + "  multiplier: " + GameManager.multiplier + "x  nuts: " + (GameData.Instance != null ? GameData.Instance.totalCoins : 0) + "  run nuts: " + GameManager.coins + "  lane: " + lane);
		StringBuilder open = new StringBuilder ();
		foreach (GameObject panel in GameScene.Panels) {
			if (panel != null && panel.activeInHierarchy) open.Append (open.Length > 0 ? ", " : "").Append (panel.name);
		}
		screen.AppendLine ("open: " + open);
		screen.AppendLine ("labels:");
		foreach (UILabel label in UnityEngine.Object.FindObjectsOfType (typeof(UILabel))) {
			if (label.enabled) screen.AppendLine ("  " + label.gameObject.name + ": " + label.text + (label.color.a < 1 && label.text.Length > 0 ? " (dimmed)" : ""));
		}
		string powerUp = "none";
		if (GUIManager.Instance != null) {
			GameObject image = GameData.Instance.controlScheme == 0 ? GUIManager.Instance.buttonPowerUpImage : GUIManager.Instance.buttonPowerUpAlternativeImage;
			if (image.activeInHierarchy) powerUp = image.GetComponent<UISprite> ().spriteName;
		}
		screen.AppendLine ("power-up button: " + powerUp);
		GameManager.GameStates state = GameManager.currentState;
		// Road and truck lines are printed only in states where both the player and the truck are
		// on the road.
		if (state == GameManager.GameStates.introPlaying || state == GameManager.GameStates.gamePlaying || state == GameManager.GameStates.pauseMenu || state == GameManager.GameStates.gameOver) {
			Vector3 car = GameManager.Instance.player.transform.position, truck = EnemyController.instance.transform.position;
			screen.AppendLine (Road (car));
			screen.AppendLine ("truck: " + (car.z - truck.z).ToString ("0.0", CultureInfo.InvariantCulture) + " behind in lane " + Lane (truck));
		}
		CarManager cars = UnityEngine.Object.FindObjectOfType<CarManager> ();
		CarViewer viewer = UnityEngine.Object.FindObjectOfType<CarViewer> ();
		// FindObjectOfType finds only active objects, so the viewer is found only while the cars
		// page is showing. The shown skin is found by matching the viewer's mesh to a car's m_mesh
		// and the material's texture name to a skin's m_texture.
		if (viewer != null) {
			Mesh mesh = viewer.GetComponentInChildren<MeshFilter> ().sharedMesh;
			foreach (Car shown in cars.m_cars) {
				foreach (Car.Skin skin in shown.m_skins) {
					if (shown.m_mesh == mesh && skin.m_texture == viewer.m_carMaterial.mainTexture.name) screen.AppendLine ("car: viewing " + shown.m_name + ", " + skin.m_name);
				}
			}
		} else if (GUIManager.Instance != null && !GUIManager.Instance.garagePanel.activeInHierarchy) {
			// Outside the garage, the driven car and skin are read from m_currentCar and
			// m_currentSkin.
			Car driven = cars.m_cars[cars.m_currentCar];
			screen.AppendLine ("car: " + driven.m_name + ", " + driven.m_skins[cars.m_currentSkin].m_name);
		}
		StringBuilder toggles = new StringBuilder ();
		foreach (UIToggle toggle in UnityEngine.Object.FindObjectsOfType (typeof(UIToggle))) {
			toggles.Append (toggles.Length > 0 ? ", " : "").Append (toggle.name + (toggle.value ? " on" : " off"));
		}
		if (toggles.Length > 0) screen.AppendLine ("toggles: " + toggles);
		// Printed only when time runs at other than normal speed.
		if (Time.timeScale != 1) screen.AppendLine ("time scale: " + Time.timeScale.ToString ("0.00", CultureInfo.InvariantCulture));
		GoogleMobileAds.Api.BannerView banner = GoogleMobileAds.Api.BannerView.current;
		screen.AppendLine ("banner: " + (banner == null ? "none" : banner.shown ? "shown" : "hidden"));
		return screen.ToString ();
	}

	/// <summary>The stage, the bend, and in each lane the nearest thing ahead of the car within one obstacle set.</summary>
	static string Road (Vector3 car)
	{
		LevelManager level = UnityEngine.Object.FindObjectOfType<LevelManager> ();
		BendController bend = UnityEngine.Object.FindObjectOfType<BendController> ();
		StringBuilder road = new StringBuilder ("road: " + level.stages[level.currentStage].name + "  bend " + bend.materials[0].GetVector ("_QOffset").x.ToString ("0.00", CultureInfo.InvariantCulture));
		// Each lane slot starts empty with a limit of 120, one obstacle set's length. A collider
		// replaces the slot when it is ahead of the car and no farther than the current nearest,
		// so on equal distances the later one found wins. Lanes -2 to 2 map to indices 0 to 4.
		string[] nearest = { "-", "-", "-", "-", "-" };
		float[] nearestDistance = { 120, 120, 120, 120, 120 };
		foreach (Collider collider in UnityEngine.Object.FindObjectsOfType (typeof(Collider))) {
			int lane = Lane (collider.transform.position) + 2;
			float distance = collider.transform.position.z - car.z;
			string thing = collider.enabled ? Thing (collider.gameObject) : null;
			if (thing != null && lane >= 0 && lane < 5 && distance > 0 && distance <= nearestDistance[lane]) {
				nearest[lane] = thing + " " + Mathf.RoundToInt (distance);
				nearestDistance[lane] = distance;
			}
		}
		for (int lane = 0; lane < 5; lane++) road.Append ("  " + (lane - 2) + ": " + nearest[lane]);
		return road.ToString ();
	}

	static int Lane (Vector3 position)
	{
		// Inverts the 3-unit lane spacing: x = -6 gives -2, and x = 4 rounds to 1.
		return Mathf.RoundToInt (position.x / 3);
	}

	static string Thing (GameObject go)
	{
		// Coins and crates drop out once their renderer is disabled, and colliders with no
		// matching component or tag give null and are skipped. An Obstacle-tagged collider whose
		// parent is tagged Animated is the rock of an animated obstacle.
		Coin coin = go.GetComponent<Coin> ();
		if (coin != null || go.GetComponent<PowerUpContainer> () != null) {
			if (!go.GetComponentInChildren<Renderer> ().enabled) return null;
			return coin == null ? "power-up crate" : coin.golden ? "golden nut" : "nut";
		}
		if (go.CompareTag ("StaticObstacle")) return "static obstacle";
		if (go.CompareTag ("Destructible")) return "destructible";
		if (!go.CompareTag ("Obstacle")) return null;
		return go.transform.parent != null && go.transform.parent.CompareTag ("Animated") ? "animated obstacle" : "obstacle";
	}
}
