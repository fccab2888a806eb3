/*
 * Checks game rules directly against GameManager, GameData, CarController and the scene's objects.
 * These cover item prices and top levels, the distances at which the multiplier rises, how
 * power-ups act during a run, what the chasing truck and the bomb do to obstacles, how stages
 * rotate, and the second control scheme. The last test exercises small helper components. Most
 * tests start a run with StartRun and poll with WaitUntil, whose result is asserted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class RuleTests : SceneTest
{
	/// <summary>
	/// Each row pairs an item with its price. A balance of cost - 1 must be refused without
	/// changing it, while exactly cost must be accepted, leave 0 and write GameData.txt.
	/// </summary>
	[Theory]
	[InlineData (ShopItem.Type.Headstart, 1000)]
	[InlineData (ShopItem.Type.Revive, 1500)]
	[InlineData (ShopItem.Type.Bomb, 500)]
	[InlineData (ShopItem.Type.Nitro, 500)]
	[InlineData (ShopItem.Type.Slowdown, 500)]
	[InlineData (ShopItem.Type.Magnet, 500)]
	public void AnItemIsBoughtOnlyWithEnoughNutsAndBelowTheTopLevel (ShopItem.Type type, int cost)
	{
		GameData data = GameData.Instance;
		data.totalCoins = cost - 1;
		Assert.False (data.CanBuyItem (type));
		Assert.False (data.BuyItem (type));
		Assert.Equal (cost - 1, data.totalCoins);

		data.totalCoins = cost;
		Assert.True (data.CanBuyItem (type));
		Assert.True (data.BuyItem (type));
		Assert.Equal (0, data.totalCoins);
		Assert.True (File.Exists (Path.Combine (DataPath, "GameData.txt")));

		// Headstart and revive leave before the top-level check. The four power-ups at level 4
		// refuse a purchase even with 100000 nuts.
		if (type == ShopItem.Type.Headstart || type == ShopItem.Type.Revive) return;
		foreach (PowerUp p in data.powerUpValues) p.level = 4;
		data.totalCoins = 100000;
		Assert.False (data.CanBuyItem (type));
		Assert.False (data.BuyItem (type));
		Assert.Equal (100000, data.totalCoins);
	}

	[Fact]
	public void GearsComeAtOneAndThreeMilesAndSpacePowerUpsFurther ()
	{
		// The multiplier is still 2 just before mile 3 and turns 3 within 0.01 miles of it, and
		// the power-up spacing steps from 7 to 8 with it.
		StartRun (true);
		Assert.True (WaitUntil (() => GameManager.miles >= 2.95f, 200));
		Assert.Equal (2, GameManager.multiplier);
		Assert.Equal (7, GameManager.powerUpDistance);
		Assert.True (WaitUntil (() => GameManager.multiplier == 3, 5));
		Assert.InRange (GameManager.miles, 3f, 3.01f);
		Assert.Equal (8, GameManager.powerUpDistance);
		// Speed is read a tenth of a second after the change, when it is expected to be 40.
		Wait (0.1f);
		Assert.Equal (40, GameManager.speed);
	}

	[Fact]
	public void WhileInvincibleObstaclesAreKnockedAwayButAStaticOneStillCrashes ()
	{
		StartRun (false);
		// A nitro is granted and fired. While invincible, the first obstacle turns non-kinematic
		// and gets a force, yet the run goes on and the truck stays near z = -7.
		GameManager.PowerUpPickedUp (GameManager.PowerUpType.nitro);
		Do ("GUIManager OnPowerUp");
		Rigidbody obstacle = Find ("Start_Cars_O0").rigidbody;
		Assert.True (WaitUntil (() => !obstacle.isKinematic, 6));
		Assert.Equal (GameManager.GameStates.gamePlaying, State);
		Assert.True (obstacle.forces.Count > 0);
		Assert.InRange (Truck.position.z, -7.02f, -6.9f);

		GameObject staticObstacle = null;
		// A static obstacle more than 40 units ahead is found, and the player steers into its
		// lane. Lanes are 3 units apart, so x = 6 gives lane 2 and two right turns, and x = -3
		// gives one left turn.
		Assert.True (WaitUntil (() => (staticObstacle = Object.FindObjectsOfType (typeof(Collider)).Select (c => ((Collider)c).gameObject).FirstOrDefault (go => go.CompareTag ("StaticObstacle") && go.transform.position.z > 40)) != null, 5));
		int lane = Mathf.RoundToInt (staticObstacle.transform.position.x / 3);
		for (int i = 0; i < lane; i++) Do ("GUIManager OnTurnRight");
		for (int i = 0; i > lane; i--) Do ("GUIManager OnTurnLeft");
		// Invincibility is still on, yet the static obstacle ends the run.
		Assert.True (CarController.invincible);
		Assert.True (WaitUntil (() => State == GameManager.GameStates.gameOver, 5));
	}

	[Fact]
	public void NitroBoostsSlowMotionFadesTimeAndTheMagnetPullsCoinsFromTheNextLane ()
	{
		StartRun (false);
		// The player moves to lane -1 before the magnet starts, and 28 coins are reached while the
		// screen reports that lane.
		Do ("GUIManager OnTurnLeft");
		GameManager.PowerUpPickedUp (GameManager.PowerUpType.magnet);
		Do ("GUIManager OnPowerUp");
		Assert.True (Player.GetComponent<CarController> ().go_Magnet.activeSelf);
		Assert.True (WaitUntil (() => GameManager.coins == 28, 5));
		Assert.Contains ("lane: -1", Screen);
		Do ("GUIManager OnTurnLeft");

		// Slow motion drops timeScale to between 0.1 and 0.3. Half a second later it is back to
		// 0.66, and it returns to 1 within eight seconds.
		GameManager.PowerUpPickedUp (GameManager.PowerUpType.slow);
		Do ("GUIManager OnPowerUp");
		Wait (0.1f);
		Assert.InRange (Time.timeScale, 0.1f, 0.3f);
		Wait (0.5f);
		Assert.Equal (0.66f, Time.timeScale, 3);
		Assert.True (WaitUntil (() => Time.timeScale == 1, 8));

		// Nitro sets speed to multiplier * 5 + 45 and widens the field of view from 60 to 70 until
		// invincibility ends.
		GameManager.PowerUpPickedUp (GameManager.PowerUpType.nitro);
		Do ("GUIManager OnPowerUp");
		Wait (1.1f);
		Assert.Equal (GameManager.multiplier * 5 + 45, GameManager.speed);
		Assert.Equal (70, Camera.main.fieldOfView);
		Assert.True (WaitUntil (() => !CarController.invincible, 8));
		Assert.Equal (60, Camera.main.fieldOfView);
	}

	[Fact]
	public void TheChasingTruckSmashesObstaclesInItsWay ()
	{
		StartRun (false);
		// The player turns right once the first obstacle is within 14 units, leaving it to the
		// truck. The truck then turns off its collider, makes it non-kinematic and gives it a last
		// force of (0, 15000, 30000), while the run continues.
		Transform obstacle = Find ("Start_Cars_O0").transform;
		Assert.True (WaitUntil (() => obstacle.position.z < 14, 8));
		Do ("GUIManager OnTurnRight");

		Assert.True (WaitUntil (() => !obstacle.collider.enabled, 2));
		Assert.False (obstacle.rigidbody.isKinematic);
		Assert.Equal (new Vector3 (0, 15000, 30000), obstacle.rigidbody.forces.Last ());
		Assert.Equal (GameManager.GameStates.gamePlaying, State);
	}

	[Fact]
	public void TheBombClearsObstaclesInReachOnly ()
	{
		StartRun (true);
		Wait (4);
		// After four seconds of driving, targets are split by z: up to 15, above 15 and below 40,
		// and from 40 up to 300.
		List<Transform> targets = Object.FindObjectsOfType (typeof(Collider)).Select (c => ((Collider)c).transform).Where (t => t.CompareTag ("Obstacle") || t.CompareTag ("Destructible")).ToList ();
		List<Transform> near = targets.Where (t => t.position.z <= 15).ToList ();
		List<Transform> inReach = targets.Where (t => t.position.z > 15 && t.position.z < 40).ToList ();
		List<Transform> beyond = targets.Where (t => t.position.z >= 40 && t.position.z < 300).ToList ();
		Assert.NotEmpty (inReach);
		Assert.NotEmpty (beyond);

		GameManager.PowerUpPickedUp (GameManager.PowerUpType.bomb);
		Do ("GUIManager OnPowerUp");
		// Right after the bomb, the near targets lose their colliders while those in reach keep
		// theirs. The near ones are gone by 0.8 s and those in reach 0.5 s later. t == null uses
		// the engine's equality, which treats a destroyed object as null.
		Assert.All (near, t => Assert.False (t.collider.enabled));
		Assert.All (inReach, t => Assert.True (t.collider.enabled));
		Wait (0.8f);
		Assert.All (near, t => Assert.True (t == null));
		Wait (0.5f);
		Assert.All (inReach, t => Assert.True (t == null));
		Assert.All (beyond, t => Assert.True (t != null && t.collider.enabled));
	}

	[Fact]
	public void StagesRotateAndEachClosingSceneryClosesAStage ()
	{
		StartRun (true);
		// The last child of Scenery is the newest piece, and its name is recorded each time it
		// changes. The stage is sampled on every poll. The condition always returns false, so
		// polling lasts until WaitUntil's 900-second limit.
		Transform scenery = Find ("Scenery").transform;
		LevelManager level = Object.FindObjectOfType<LevelManager> ();
		HashSet<string> spawned = new HashSet<string> ();
		HashSet<int> stages = new HashSet<int> ();
		Transform last = scenery.GetChild (scenery.childCount - 1);
		WaitUntil (() => {
			Transform now = scenery.GetChild (scenery.childCount - 1);
			if (now != last) spawned.Add (now.name);
			last = now;
			stages.Add (level.currentStage);
			return false;
		}, 900);

		// Over that span both city closing pieces and a desert piece appear, only stages 0 and 1
		// are seen, and Scenery ends with 2 or 3 pieces.
		Assert.Contains ("CityClose0(Clone)", spawned);
		Assert.Contains ("CityClose1(Clone)", spawned);
		Assert.Contains ("DesertMid1(Clone)", spawned);
		Assert.Equal (new HashSet<int> { 0, 1 }, stages);
		Assert.InRange (scenery.childCount, 2, 3);
		Assert.Equal (GameManager.GameStates.gamePlaying, State);
	}

	[Fact]
	public void TheSecondControlSchemeUsesTheAlternativeButtons ()
	{
		// Scheme 1 with one headstart opens the alternative controls. Their power-up image shows
		// the headstart sprite and anchors the amount label, while the usual image is inactive.
		Returning (d => { d.controlScheme = 1; d.headstart = 1; });
		StartRun (false);

		Assert.Contains ("open: TopBar, HUD, TapControlsAlternative", Screen);
		Assert.True (GUIManager.Instance.buttonPowerUpAlternativeImage.activeSelf);
		Assert.False (GUIManager.Instance.buttonPowerUpImage.activeInHierarchy);
		Assert.Equal ("headstart", GUIManager.Instance.buttonPowerUpAlternativeImage.GetComponent<UISprite> ().spriteName);
		Assert.Same (GUIManager.Instance.buttonPowerUpAlternativeImage, GUIManager.Instance.powerUpAmountLabel.GetComponent<UIAnchor> ().container);
	}

	/// <summary>
	/// Exposes the base class's mInstance so the test can see which object Singleton made.
	/// </summary>
	class TestSingleton : Singleton<TestSingleton>
	{
		public static TestSingleton Current { get { return (TestSingleton)mInstance; } }
	}

	[Fact]
	public void SmallPartsDoWhatTheirCodeSays ()
	{
		// TurnLeft sets speed to -0.1, and the y angle then drops 0.5 degrees over 0.1 s, wrapped
		// into 0..360 by Mathf.Repeat. For example, 0.2 becomes 359.7.
		Rotate rotate = Find ("Title").GetComponent<Rotate> ();
		Do ("Title TurnLeft");
		Assert.Equal (-0.1f, rotate.speed);
		float before = rotate.transform.eulerAngles.y;
		Wait (0.1f);
		Assert.Equal (Mathf.Repeat (before - 0.5f, 360), rotate.transform.eulerAngles.y, 3);
		Do ("Title TurnRight");
		Assert.Equal (0.1f, rotate.speed);

		// Console output is captured around OnTestClick and restored before the logged line is
		// compared.
		StringWriter log = new StringWriter ();
		TextWriter console = Console.Out;
		Console.SetOut (log);
		Do ("UITest OnTestClick");
		Console.SetOut (console);
		Assert.Equal ("log: Button 1", log.ToString ().Trim ());

		// An effect taken from the pool deactivates its own GameObject when sent Deactivate.
		GameObject effect = CFX_SpawnSystem.GetNextObject (GameManager.Instance.bombExplosion, true);
		effect.SendMessage ("Deactivate");
		Assert.False (effect.activeSelf);

		// The singleton's object is named after its type, and the same instance comes back on the
		// next read.
		TestSingleton first = TestSingleton.Current;
		Assert.Equal ("TestSingleton", first.name);
		Assert.Same (first, TestSingleton.Current);

		// Shuffle must keep the same 20 values in some order. make2D and make3D set panLevel to 0
		// and 1.
		List<int> list = Enumerable.Range (0, 20).ToList ();
		SoundManagerTools.Shuffle (ref list);
		Assert.Equal (Enumerable.Range (0, 20), list.OrderBy (i => i));
		AudioSource source = Player.audio;
		SoundManagerTools.make2D (ref source);
		Assert.Equal (0, source.panLevel);
		SoundManagerTools.make3D (ref source);
		Assert.Equal (1, source.panLevel);

		// After Initialize, the city stage has 2 obstacles and probability 0.5 in entry 0, while
		// Probabilities[1] and Properties[0] stay null.
		Stage city = Object.FindObjectOfType<LevelManager> ().stages[0];
		city.Initialize ();
		Assert.Equal (2, city.obstaclesCount);
		Assert.Equal (0.5f, city.Probabilities[0].probability);
		Assert.Null (city.Probabilities[1]);
		Assert.Null (city.Properties[0]);
	}
}
