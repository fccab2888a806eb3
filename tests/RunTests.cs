/*
 * Drives whole game runs end to end through the inherited SceneTest helpers. Do sends GUI and
 * manager commands, Wait and WaitUntil advance the engine frame by frame, and Screen reads the
 * rendered labels as text. Each test starts on a fresh program with statics reset and an empty
 * save folder. Returning seeds saved progress and restarts, so any call to it has to come before
 * StartRun.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class RunTests : SceneTest
{
	/// <summary>
	/// Collects every object tagged Obstacle by going through its colliders, so an object with
	/// several colliders appears once per collider.
	/// </summary>
	static List<GameObject> Obstacles ()
	{
		return Object.FindObjectsOfType (typeof(Collider)).Select (c => ((Collider)c).gameObject).Where (go => go.CompareTag ("Obstacle")).ToList ();
	}

	[Fact]
	public void ARunPlaysTheIntroThenDrivesGearsUpAndRecyclesTheLevel ()
	{
		Do ("GUIManager OnStartGame");
		Wait (2);
		Assert.Equal (GameManager.GameStates.introPlaying, State);
		Wait (3.1f);
		Assert.Equal (GameManager.GameStates.gamePlaying, State);
		// Two left turns move the car out of the starting lane before the long wait, as StartRun
		// does for toSafeLane.
		Do ("GUIManager OnTurnLeft", "GUIManager OnTurnLeft");

		LevelManager level = Object.FindObjectOfType<LevelManager> ();
		HashSet<int> stages = new HashSet<int> ();
		int mostSets = 0;
		bool powerUpOnSpawnPoint = false;
		// The lambda samples the level on every frame until a mile is covered, for at most 90
		// seconds, so the sets below record values seen at any point of the run, not just at the
		// end.
		Assert.True (WaitUntil (() => {
			stages.Add (level.currentStage);
			// Keeps the highest number of objects named with the "_(Clone)" suffix seen on any one
			// frame. The float Max is rounded back to an int.
			mostSets = Mathf.RoundToInt (Mathf.Max (mostSets, Object.FindObjectsOfType (typeof(Transform)).Count (t => t.name.EndsWith ("_(Clone)"))));
			foreach (PowerUpContainer p in Object.FindObjectsOfType (typeof(PowerUpContainer))) {
				// Turns true once any sibling tagged SpawnPoint sits exactly on a container's
				// position, and never turns back to false.
				foreach (Transform child in p.transform.parent) powerUpOnSpawnPoint |= child.CompareTag ("SpawnPoint") && child.position == p.transform.position;
			}
			return GameManager.miles >= 1;
		}, 90));
		// Lets 0.1 s more of play run after the mile mark before the checks read speed, multiplier
		// and labels.
		Wait (0.1f);

		Assert.Equal (2, GameManager.multiplier);
		Assert.Equal (35, GameManager.speed);
		string screen = Screen;
		Assert.Contains ("MultiplierLabel: 2x", screen);
		Assert.Contains ("GearUpLabel: Gear up!", screen);
		Assert.Contains ("DistanceLabel: 1.0", screen);
		Assert.Contains (1, stages);
		Assert.InRange (mostSets, 2, 3);
		Assert.True (powerUpOnSpawnPoint);
	}

	[Fact]
	public void SteeringMovesBetweenFiveLanesAndAQuickReversalSqueals ()
	{
		StartRun (false);
		// Three left turns from the middle lane stop at lane -2, so the third turn is expected to
		// do nothing at the edge, and the position check expects x near -6.
		Do ("GUIManager OnTurnLeft", "GUIManager OnTurnLeft", "GUIManager OnTurnLeft");
		Wait (1.5f);
		Assert.Contains ("lane: -2", Screen);
		Assert.InRange (Player.transform.position.x, -6.01f, -5.9f);

		Do ("GUIManager OnTurnRight");
		Wait (1);
		Assert.Contains ("lane: -1", Screen);
		// Reversing 0.3 s after a left turn counts as the quick reversal that the debris and
		// steer-animation checks expect.
		Do ("GUIManager OnTurnLeft");
		Wait (0.3f);
		Do ("GUIManager OnTurnRight");

		Assert.True (Player.GetComponent<CarController> ().wheelDebrisLeft.particleSystem.isPlaying);
		Assert.Equal ("car-steerRightTurn", Player.GetComponentInChildren<Animation> ().playing);
	}

	[Fact]
	public void CoinsCountTheMultiplierAndQuickPickupsRaiseTheSeries ()
	{
		StartRun (true);

		// The coin count is checked twice: first 3 with a series of 2, then the next rise, which
		// must land on 28 within three seconds.
		Assert.True (WaitUntil (() => GameManager.coins == 3, 10));
		Assert.Equal (2, GameManager.coinSeries);
		Assert.True (WaitUntil (() => GameManager.coins > 3, 3));
		Assert.Equal (28, GameManager.coins);
		Assert.Contains ("PointsLabel: 28", Screen);
	}

	[Fact]
	public void PassingObstaclesThrowsDestructiblesAndStartsAnimatedOnes ()
	{
		StartRun (true);
		Rigidbody destructible = Find ("Start_Cars_D6").rigidbody;
		Animation animated = Find ("Start_Cars_A7").animation;

		Assert.True (WaitUntil (() => !destructible.isKinematic, 10));
		Assert.Equal (new Vector3 (0, 500, -250), destructible.forces[0]);
		Assert.True (WaitUntil (() => animated.playing == "rockfall", 5));
	}

	[Fact]
	public void APickedUpPowerUpShowsOnTheButtonAndWorksWhenTapped ()
	{
		StartRun (true);
		Assert.True (WaitUntil (() => GameManager.currentPowerUp != GameManager.PowerUpType.none, 60));
		GameManager.PowerUpType type = GameManager.currentPowerUp;
		// The values table is read at the enum value minus one, so a type with value 1 reads entry
		// 0.
		PowerUp values = GameData.Instance.powerUpValues[(int)type - 1];
		Assert.Contains ("power-up button: " + type, Screen);
		Assert.Contains ("PowerUpAmountLabel: " + values.Amount, Screen);
		Assert.Contains ("PowerUpInfoLabel: " + values.name, Screen);
		// Obstacles closer than the power-up's Duration are captured before it is used, so the
		// bomb case can check that each one is gone.
		List<GameObject> inReach = Obstacles ().Where (o => o.transform.position.z < values.Duration).ToList ();

		Do ("GUIManager OnPowerUp");
		Wait (1.5f);

		Assert.Contains ("power-up button: none", Screen);
		switch (type) {
		case GameManager.PowerUpType.bomb:
			// Unity's == reports a destroyed object as null, which is what marks a bombed
			// obstacle.
			Assert.All (inReach, o => Assert.True (o == null));
			break;
		case GameManager.PowerUpType.nitro:
			Assert.True (CarController.invincible);
			Assert.True (GameManager.speed > 40);
			break;
		case GameManager.PowerUpType.slow:
			Assert.InRange (Time.timeScale, 0.6f, 0.7f);
			break;
		// Any type not named above is expected to be the magnet.
		default:
			Assert.True (Player.GetComponent<CarController> ().go_Magnet.activeSelf);
			break;
		}
	}

	[Fact]
	public void AHeadstartInStockIsOfferedAndBoostsToNineTenthsOfAMile ()
	{
		// A stock of 2 lets the test see one headstart used while one stays saved.
		Returning (d => { d.headstart = 2; });
		StartRun (false);
		Assert.Contains ("power-up button: headstart", Screen);

		Do ("GUIManager OnPowerUp");
		Wait (1.2f);
		Assert.Equal (110, GameManager.speed);
		Assert.True (CarController.invincible);
		Assert.Equal (1, GameData.Instance.headstart);

		// Speed going back to 30 marks the end of the boost, and the distance must then lie
		// between 0.9 and 1 mile.
		Assert.True (WaitUntil (() => GameManager.speed == 30, 30));
		Assert.InRange (GameManager.miles, 0.9f, 1f);
		Assert.False (CarController.invincible);
	}

	[Fact]
	public void AnUntakenHeadstartOfferEnds ()
	{
		Returning (d => { d.headstart = 1; });
		StartRun (true);
		// Six seconds of play without a tap must close the offer and leave the stock at 1.
		Wait (6);
		Assert.Contains ("power-up button: none", Screen);
		Assert.Equal (1, GameData.Instance.headstart);
	}

	[Fact]
	public void AFrontalHitCrashesAndTheTruckOvertakes ()
	{
		// Staying in the starting lane is expected to hit an obstacle head on within 10 seconds.
		StartRun (false);

		Assert.True (WaitUntil (() => State == GameManager.GameStates.gameOver, 10));
		Assert.Equal ("truck_overtake_right", Truck.animation.playing);
		Assert.True (Player.rigidbody.useGravity);
		Assert.True (WaitUntil (() => State == GameManager.GameStates.scoreScreen, 5));
	}

	[Fact]
	public void ASideHitSparksAndTheTruckChasesAgainThenBacksAway ()
	{
		StartRun (false);
		// The car moves right first, then cuts back left once obstacle O0 is closer than 1.5, so
		// it clips that car's side.
		Do ("GUIManager OnTurnRight");
		Transform obstacle = Find ("Start_Cars_O0").transform;
		Assert.True (WaitUntil (() => obstacle.position.z < 1.5f, 10));

		Do ("GUIManager OnTurnLeft");
		Assert.True (WaitUntil (() => Find ("Sparks(Clone)") != null, 0.5f));
		Do ("GUIManager OnTurnLeft", "GUIManager OnTurnLeft");
		Wait (4.5f);
		Assert.Equal (GameManager.GameStates.gamePlaying, State);
		Assert.InRange (Truck.position.z, -4.02f, -3.98f);
		Wait (8);
		Assert.InRange (Truck.position.z, -7.02f, -6.9f);
	}

	[Fact]
	public void AReviveInStockIsOfferedAndContinuesTheRun ()
	{
		Returning (d => { d.revive = 1; });
		StartRun (false);
		Assert.True (WaitUntil (() => State == GameManager.GameStates.gameOver, 10));
		// The extra 1.1 s lets the continue offer open, and time is then frozen at scale 0.
		Wait (1.1f);
		Assert.Contains ("ReviveLeftLabel: You have 1 left", Screen);
		Assert.Equal (0, Time.timeScale);

		Do ("GUIManager OnRevive");
		// OnRevive takes effect at once, since state and time scale are checked before any frame
		// runs.
		Assert.Equal (GameManager.GameStates.gamePlaying, State);
		Assert.Equal (1, Time.timeScale);
		Assert.Equal (0, GameData.Instance.revive);
		Wait (0.1f);
		// Collisions are off just after the revive, so the car can pass what it crashed into.
		Assert.False (Player.rigidbody.detectCollisions);
		Do ("GUIManager OnTurnLeft", "GUIManager OnTurnLeft");
		Wait (3);
		Assert.Equal (GameManager.GameStates.gamePlaying, State);
		Assert.Equal (1, GameManager.continues);
	}

	[Fact]
	public void AnUnansweredReviveOfferEndsOnTheScoreScreen ()
	{
		Returning (d => { d.revive = 1; });
		StartRun (false);
		Assert.True (WaitUntil (() => State == GameManager.GameStates.gameOver, 10));
		Wait (1.1f);
		Assert.Contains ("ContinueWindow", Screen);
		// Left unanswered, the offer gives way to the score screen within 8 seconds and the revive
		// stays in stock.
		Assert.True (WaitUntil (() => State == GameManager.GameStates.scoreScreen, 8));
		Assert.Equal (1, GameData.Instance.revive);
	}

	[Fact]
	public void TheScoreScreenCountsMilesAndCoinsAndKeepsTheHighscore ()
	{
		Returning (d => { d.highscore = 100; d.totalCoins = 10; });
		Do ("GameManager OnGameCenter");
		StartRun (false);
		Do ("GUIManager OnTurnLeft", "GUIManager OnTurnLeft");
		Assert.True (WaitUntil (() => GameManager.coins >= 28, 10));
		Do ("GUIManager OnTurnRight", "GUIManager OnTurnRight");
		Assert.True (WaitUntil (() => State == GameManager.GameStates.scoreScreen, 30));
		Wait (2);

		// For example 0.5 miles and 28 coins give 528. The label below formats it with "#,#" in
		// the invariant culture, so 1234 shows as 1,234.
		int score = Mathf.FloorToInt (GameManager.miles * 1000 + GameManager.coins);
		Assert.Equal (score, GameManager.totalScore);
		Assert.Contains ("ScoreLabel: " + score.ToString ("#,#"), Screen);
		Assert.Contains ("ScoreNewHighscoreLabel: New highscore!", Screen);
		Assert.Equal (score, GooglePlayGames.PlayGamesPlatform.Instance.BestScore ("YOUR_LEADERBOARD_ID"));
		// Coins are read before Restart, which puts every static field back to its start value.
		int coins = GameManager.coins;
		Restart ();
		Assert.Equal (score, GameData.Instance.highscore);
		Assert.Equal (10 + coins, GameData.Instance.totalCoins);
		Assert.Equal (1, GameData.Instance.totalGamesPlayed);
	}

	[Fact]
	public void EqualToTheHighscoreIsNoNewHighscore ()
	{
		StartRun (false);
		Assert.True (WaitUntil (() => State == GameManager.GameStates.scoreScreen, 15));
		int score = GameManager.totalScore;
		Do ("GUIManager OnHome");
		// The run is deterministic, so a second run on a save with this highscore scores the same
		// and must not count as new.
		Returning (d => { d.highscore = score; });

		StartRun (false);
		Assert.True (WaitUntil (() => State == GameManager.GameStates.scoreScreen, 15));
		Assert.Equal (score, GameManager.totalScore);
		Assert.False (GameManager.newHighscore);
	}

	[Fact]
	public void PauseStopsTimeAndResumeCountsDownBeforePlayGoesOn ()
	{
		StartRun (true);
		Do ("GUIManager OnPause");
		Wait (0.5f);
		Assert.Equal (GameManager.GameStates.pauseMenu, State);
		Assert.Equal (0, Time.timeScale);
		Assert.Contains ("open: TopBar, PauseMenu", Screen);
		float miles = GameManager.miles;

		Do ("GUIManager OnResume");
		Assert.Contains ("CountdownLabel: 3", Screen);
		Wait (1.1f);
		Assert.Contains ("CountdownLabel: 2", Screen);
		// Distance stands still while the countdown runs.
		Assert.Equal (miles, GameManager.miles);
		Wait (2.5f);
		Assert.Equal (GameManager.GameStates.gamePlaying, State);
		Assert.True (GameManager.miles > miles);

		Do ("GUIManager OnPause");
		Wait (0.1f);
		Do ("GUIManager OnHome");
		Assert.Equal (GameManager.GameStates.mainMenu, State);
		Assert.Equal (0, GameManager.speed);
		Assert.Equal (Vector3.zero, Player.transform.position);
		Assert.Contains ("open: TopBar, MainMenu", Screen);
	}

	[Fact]
	public void TheRoadBendsDuringPlayAndStraightensOnReset ()
	{
		BendController bend = Object.FindObjectOfType<BendController> ();
		StartRun (true);
		float most = 0;
		Assert.True (WaitUntil (() => {
			// Tracks the largest sideways offset of the first bent material, for up to two minutes
			// of play.
			most = Mathf.Max (most, Mathf.Abs (bend.materials[0].GetVector ("_QOffset").x));
			return most > 1;
		}, 120));
		Assert.Equal (-2, bend.materials[1].GetVector ("_QOffset").y);
		// The skybox yaw follows the road offset wrapped into 0 to 360, compared to three decimal
		// places.
		Assert.Equal (Mathf.Repeat (bend.materials[0].GetVector ("_QOffset").x, 360), bend.skybox.eulerAngles.y, 3);

		Do ("GUIManager OnPause");
		Wait (0.1f);
		Do ("GUIManager OnHome");
		Assert.Equal (0, bend.materials[0].GetVector ("_QOffset").x);
		Assert.Equal (0, bend.skybox.eulerAngles.y);
	}

	[Fact]
	public void HomeAfterARunLaysTheFirstTwoSceneriesAtTheStart ()
	{
		StartRun (true);
		// Thirty seconds of play recycles sceneries before the test goes back home.
		Wait (30);
		Do ("GUIManager OnPause");
		Wait (0.1f);
		Do ("GUIManager OnHome");

		List<float> starts = new List<float> ();
		foreach (Transform scenery in LevelManager.sceneryParent) {
			if (scenery.gameObject.activeSelf) starts.Add (scenery.position.z);
		}
		// Only active sceneries count, in child order, and home must leave exactly two of them, at
		// z 0 and 120.
		Assert.Equal (new List<float> { 0, 120 }, starts);
	}
}
