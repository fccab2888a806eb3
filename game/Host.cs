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
		string[] words = line.Trim ().Split (new char[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0) return "";
		if (words[0] == "show") return Screen ();
		if (words.Length < 2) return "commands: <object> <method>, key <KeyCode>, wait <seconds>, show";
		if (words[0] == "wait") {
			float seconds;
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
		GameObject target = GameObject.Find (words[0]);
		if (target == null) return "no object named " + words[0] + " on the screen";
		if (!GameScene.IsButton (words[0], words[1])) return "no button sends " + words[1] + " to " + words[0];
		target.SendMessage (words[1]);
		return "";
	}

	public static string Screen ()
	{
		StringBuilder screen = new StringBuilder ();
		string lane = "-";
		if (GameManager.Instance != null && GameManager.Instance.player != null) lane = Mathf.RoundToInt (GameManager.Instance.player.transform.position.x / 3).ToString ();
		screen.AppendLine ("state: " + GameManager.currentState);
		screen.AppendLine ("miles: " + GameManager.miles.ToString ("0.00", CultureInfo.InvariantCulture) + "  speed: " + GameManager.speed.ToString ("0.0", CultureInfo.InvariantCulture) + "  multiplier: " + GameManager.multiplier + "x  nuts: " + (GameData.Instance != null ? GameData.Instance.totalCoins : 0) + "  run nuts: " + GameManager.coins + "  lane: " + lane);
		StringBuilder open = new StringBuilder ();
		foreach (GameObject panel in GameScene.Panels) {
			if (panel != null && panel.activeInHierarchy) open.Append (open.Length > 0 ? ", " : "").Append (panel.name);
		}
		screen.AppendLine ("open: " + open);
		screen.AppendLine ("labels:");
		foreach (UILabel label in UnityEngine.Object.FindObjectsOfType (typeof(UILabel))) {
			if (label.enabled) screen.AppendLine ("  " + label.gameObject.name + ": " + label.text);
		}
		string powerUp = "none";
		if (GUIManager.Instance != null) {
			GameObject image = GameData.Instance.controlScheme == 0 ? GUIManager.Instance.buttonPowerUpImage : GUIManager.Instance.buttonPowerUpAlternativeImage;
			if (image.activeInHierarchy) powerUp = image.GetComponent<UISprite> ().spriteName;
		}
		screen.AppendLine ("power-up button: " + powerUp);
		GoogleMobileAds.Api.BannerView banner = GoogleMobileAds.Api.BannerView.current;
		screen.AppendLine ("banner: " + (banner == null ? "none" : banner.shown ? "shown" : "hidden"));
		return screen.ToString ();
	}
}
