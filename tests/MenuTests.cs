/*
 * Checks the main menu and settings of the game scene: what the menu shows at boot for given saved
 * progress, that reloading the scene keeps a single set of managers, and how settings, reset,
 * sign-in, rating and quitting behave. It also checks how progress is written to GameData.txt and
 * read back from it. Each test sets saved values through Returning, acts through Do, then reads
 * the Screen text or the managers' fields. Restart shows what survives.
 */
using System.IO;
using System.Linq;
using GooglePlayGames;
using GoogleMobileAds.Api;
using UnityEngine;
using Xunit;

public class MenuTests : SceneTest
{
	[Fact]
	public void BootShowsTheMenuWithTheSavedProgressAndABanner ()
	{
		// 1234 is shown with a thousands separator. With 1600 nuts the garage shows a badge of 6
		// instead of its label, matching the six items that RuleTests prices at 1500 or less (four
		// at 500, one at 1000, one at 1500).
		Returning (d => { d.highscore = 1234; d.totalCoins = 1600; });

		string screen = Screen;
		Assert.Contains ("state: mainMenu", screen);
		Assert.Contains ("HighscoreLabel: 1,234", screen);
		Assert.Contains ("TotalCoinsLabel: *1600", screen);
		Assert.Contains ("GarageBadgeLabel: 6", screen);
		Assert.DoesNotContain ("GarageLabel:", screen);
		Assert.Contains ("banner: shown", screen);
	}

	[Fact]
	public void ASecondLoadOfTheSceneKeepsTheFirstManagersAndTheirProgress ()
	{
		// The managers are captured before the reload so the checks below can show that the second
		// load replaced none of them.
		GameManager game = GameManager.Instance;
		GUIManager gui = GUIManager.Instance;
		GameData data = GameData.Instance;
		EnemyController truck = EnemyController.instance;
		// 777 is set directly on the live object, so finding it after the reload proves the same
		// GameData kept running.
		data.totalCoins = 777;

		Engine.LoadLevel ("Game");
		Wait (0.1f);

		Assert.True (GameManager.Instance == game && GUIManager.Instance == gui && GameData.Instance == data && EnemyController.instance == truck);
		Assert.True (game != null && gui != null && data != null && truck != null);
		// Each of the four manager types must exist exactly once after the reload, with no
		// duplicate.
		foreach (System.Type type in new System.Type[] { typeof(GameManager), typeof(GUIManager), typeof(GameData), typeof(EnemyController) }) {
			Assert.Single (Object.FindObjectsOfType (type));
		}
		Assert.Equal (777, GameData.Instance.totalCoins);
	}

	[Fact]
	public void TheGarageBadgeGivesWayToTheGarageLabelWhenNothingIsAffordable ()
	{
		// 499 is one below the cheapest price of 500 in RuleTests, so nothing is affordable and
		// the plain Garage label returns.
		Returning (d => { d.totalCoins = 499; });

		Assert.Contains ("GarageLabel: Garage", Screen);
		Assert.DoesNotContain ("GarageBadgeLabel", Screen);
	}

	[Fact]
	public void SettingsChangeMuteAndControlsAndAreSavedOnClose ()
	{
		// Each toggle mutes its channel, and OnControlB picks scheme 1, which its button's sprite
		// shows. Closing the panel saves the settings.
		Do ("GUIManager OnSettings", "MusicToggle OnClick", "SoundToggle OnClick", "GUIManager OnControlB");
		Assert.Contains ("open: TopBar, MainMenu, OptionsPanel", Screen);
		Assert.True (SoundManager.mutedMusic);
		Assert.True (SoundManager.mutedSFX);
		Assert.Equal ("boxSolidRounded", GUIManager.Instance.buttonControlsB.spriteName);
		Do ("GUIManager OnClose");
		Assert.DoesNotContain ("OptionsPanel", Screen);

		// After Restart, the saved flags show music and sounds off and scheme 1, and the music is
		// muted again.
		Restart ();
		Assert.False (GameData.Instance.playMusic);
		Assert.False (GameData.Instance.playSounds);
		Assert.Equal (1, GameData.Instance.controlScheme);
		Assert.True (SoundManager.mutedMusic);

		// OnSwitchControls turns scheme 1 back to 0.
		Do ("GUIManager OnSettings", "GUIManager OnSwitchControls", "GUIManager OnCredits");
		Assert.Equal (0, GameData.Instance.controlScheme);
		Assert.Contains ("CreditsLabel: Credits", Screen);
		Do ("GUIManager OnCloseCredits");
		Assert.DoesNotContain ("CreditsScreen", Screen);
	}

	[Fact]
	public void ResetHighscoreClearsProgress ()
	{
		// One of each kind of progress is set, premium included, so the reset can be seen to clear
		// each of the four values checked after Restart.
		Returning (d => { d.highscore = 900; d.totalCoins = 3000; d.powerUpValues[2].level = 3; d.isPremium = true; });

		Do ("GUIManager OnSettings", "GUIManager OnResetHighscore", "GUIManager OnClose");
		Restart ();

		Assert.Equal (0, GameData.Instance.highscore);
		Assert.Equal (0, GameData.Instance.totalCoins);
		Assert.Equal (0, GameData.Instance.powerUpValues[2].level);
		Assert.False (GameData.Instance.isPremium);
	}

	[Fact]
	public void GooglePlayGamesSignsInShowsTheBoardAndSignsOut ()
	{
		Returning (d => { d.highscore = 4321; });

		// The first OnGameCenter signs in, and its message is gone after 3.1 seconds. The second
		// call keeps the mainMenu state, and the platform then reports the saved highscore 4321
		// for the board id used.
		Do ("GameManager OnGameCenter");
		Assert.Contains ("InfoLabel: Signed in successfully", Screen);
		Assert.Contains ("LeaderboardLabel: Leaderboard", Screen);
		Wait (3.1f);
		Assert.DoesNotContain ("InfoScreen", Screen);

		Do ("GameManager OnGameCenter");
		Assert.Equal (GameManager.GameStates.mainMenu, State);
		Assert.Equal (4321, PlayGamesPlatform.Instance.BestScore ("YOUR_LEADERBOARD_ID"));
		Assert.True (Camera.main.enabled);

		// After Restart the user is already signed in. Logging out clears autoLogin, brings back
		// the login button and closes the options panel.
		Restart ();
		Assert.True (Social.localUser.authenticated);
		Do ("GUIManager OnSettings", "GameManager OnGameCenterLogout");
		Assert.False (Social.localUser.authenticated);
		Assert.False (GameData.Instance.autoLogin);
		Assert.True (GUIManager.Instance.gameCenterLogin.gameObject.activeSelf);
		Assert.DoesNotContain ("OptionsPanel", Screen);
	}

	[Fact]
	public void TheBannerShowsInMenusPauseAndScoreAndHidesInPlayAndCredits ()
	{
		// The banner is shown in menus, pause and the score screen, and hidden in credits and
		// while driving.
		Assert.Contains ("banner: shown", Screen);
		Do ("GUIManager OnSettings", "GUIManager OnCredits");
		Assert.Contains ("banner: hidden", Screen);
		Do ("GUIManager OnCloseCredits", "GUIManager OnClose");
		Assert.Contains ("banner: shown", Screen);

		StartRun (false);
		Assert.Contains ("banner: hidden", Screen);
		Do ("GUIManager OnPause");
		Assert.Contains ("banner: shown", Screen);
		Wait (0.1f);
		Do ("GUIManager OnResume");
		// Hidden is checked only 3.2 seconds after OnResume. The run is then left to reach the
		// score screen within 20 seconds, where the banner returns.
		Wait (3.2f);
		Assert.Contains ("banner: hidden", Screen);
		Assert.True (WaitUntil (() => State == GameManager.GameStates.scoreScreen, 20));
		Assert.Contains ("banner: shown", Screen);
	}

	[Fact]
	public void NoBannerIsMadeForPremium ()
	{
		Returning (d => { d.isPremium = true; });

		// BannerView.created counts the banners made. With premium it stays 0, and Screen reports
		// none.
		Assert.Equal (0, BannerView.created);
		Assert.Contains ("banner: none", Screen);
	}

	[Fact]
	public void RateAsksForTheRatePageAndEscapeOpensTheQuitWindow ()
	{
		// OnRate is counted by ratePageOpened. Escape opens the quit window, where No closes it
		// without quitting and Yes sets Engine.QuitRequested.
		Do ("GUIManager OnRate");
		Assert.Equal (1, UniRate.Instance.ratePageOpened);

		Do ("key Escape");
		Assert.Contains ("QuitLabel: Quit the game?", Screen);
		Do ("GUIManager OnQuitGameNo");
		Assert.DoesNotContain ("WindowQuit", Screen);
		Assert.False (Engine.QuitRequested);

		Do ("key Escape", "GUIManager OnQuitGameYes");
		Assert.True (Engine.QuitRequested);
	}

	[Fact]
	public void ProgressIsKeptAcrossARestart ()
	{
		// Each field gets a distinct value so it can be matched to its assertion. Car 2 with skin
		// 1 is made current.
		Returning (d => {
			d.highscore = 777;
			d.totalCoins = 55;
			d.headstart = 2;
			d.revive = 3;
			d.powerUpValues[3].level = 2;
			CarManager cars = Object.FindObjectOfType<CarManager> ();
			cars.m_cars[2].m_unlocked = true;
			cars.m_cars[2].m_skins[1].m_unlocked = true;
			cars.m_currentCar = 2;
			cars.m_currentSkin = 1;
			d.autoLogin = true;
		});

		GameData data = GameData.Instance;
		CarManager carManager = Object.FindObjectOfType<CarManager> ();
		Assert.Equal (new int[] { 777, 55, 2, 3, 2 }, new int[] { data.highscore, data.totalCoins, data.headstart, data.revive, data.powerUpValues[3].level });
		Assert.True (carManager.m_cars[2].m_skins[1].m_unlocked);
		Assert.Equal (2, carManager.m_currentCar);
		Assert.Equal (1, carManager.m_currentSkin);
		Assert.True (data.autoLogin);
		// With car 2 current, the player carries a Muscle clone.
		Assert.NotNull (Player.transform.Find ("Muscle(Clone)"));
		// 777 must not appear literally in GameData.txt, so the saved highscore is not stored as
		// plain digits.
		Assert.DoesNotContain ("777", File.ReadAllText (Path.Combine (DataPath, "GameData.txt")));
	}

	[Fact]
	public void AMissingTagFallsBackButAMissingCarOrSkinTagKeepsTheFlag ()
	{
		Returning (d => {
			d.totalCoins = 300;
			d.highscore = 20;
			CarManager cars = Object.FindObjectOfType<CarManager> ();
			cars.m_cars[1].m_unlocked = true;
			cars.m_cars[0].m_skins[2].m_unlocked = true;
		});
		string file = Path.Combine (DataPath, "GameData.txt");
		// The three removed lines carry the tags of the values set above, while the highscore's
		// line stays in the file.
		File.WriteAllLines (file, File.ReadAllLines (file).Where (line => !line.StartsWith ("tC=") && !line.StartsWith ("c1=") && !line.StartsWith ("c0s2=")));

		Restart ();

		// Without those lines, coins read 0, and car 1 and skin 2 of car 0 read locked. The kept
		// highscore still reads 20, and skin 0 of car 0 stays unlocked.
		Assert.Equal (0, GameData.Instance.totalCoins);
		Assert.Equal (20, GameData.Instance.highscore);
		CarManager carManager = Object.FindObjectOfType<CarManager> ();
		Assert.False (carManager.m_cars[1].m_unlocked);
		Assert.False (carManager.m_cars[0].m_skins[2].m_unlocked);
		Assert.True (carManager.m_cars[0].m_skins[0].m_unlocked);
	}

	[Fact]
	public void WithoutPrefsTheSettingsTakeTheirDefaults ()
	{
		// A fresh data folder has no PlayerPrefs.txt, so each setting shows its default: music and
		// sounds on, auto login off, scheme 0.
		Assert.False (File.Exists (Path.Combine (DataPath, "PlayerPrefs.txt")));
		Assert.True (GameData.Instance.playMusic);
		Assert.True (GameData.Instance.playSounds);
		Assert.False (GameData.Instance.autoLogin);
		Assert.Equal (0, GameData.Instance.controlScheme);
	}
}
