/*
 * Drives the garage screens through SceneTest's Do calls, each naming an object and a message, and
 * checks the Screen text, the game state and GameData afterwards. Each test starts from the
 * balance its Returning lambda sets and follows the money through three areas: cars and skins in
 * the car viewer, boosts and upgrades on the boosts page, and purchases in the store through
 * Unibiller. Restart is called at the end of several tests to show that what was bought or changed
 * is still there.
 */
using UnityEngine;
using Xunit;

public class GarageTests : SceneTest
{
	/// <summary>
	/// Does a fresh FindObjectOfType on every access, so no CarManager reference is held between
	/// the steps of a test.
	/// </summary>
	static CarManager Cars { get { return Object.FindObjectOfType<CarManager> (); } }

	[Fact]
	public void ACarIsViewedBoughtSelectedAndRebuilt ()
	{
		// 5600 nuts covers the second car at 5000 and then its second skin at 600, as the labels
		// below show. Buying both leaves exactly 0, which is asserted after each purchase.
		Returning (d => { d.totalCoins = 5600; });
		Do ("GUIManager OnGarage", "GUIManager OnCars");
		Assert.Equal (GameManager.GameStates.shopMenu, State);
		Assert.Contains ("CarSelectLabel: Selected", Screen);

		// While the car is not owned, picking colour 1 shows the skin price and "Buy car first",
		// and SelectCar then opens no buy window. A skin cannot be bought before its car.
		Do ("CarViewer NextCar");
		Assert.Contains ("CarSelectLabel: Tap to buy", Screen);
		Assert.Contains ("CarCostLabel: *5000", Screen);
		Do ("ColorToggle1 OnClick");
		Assert.Contains ("CarSelectLabel: Buy car first", Screen);
		Assert.Contains ("CarCostLabel: *600", Screen);
		Do ("CarViewer SelectCar");
		Assert.DoesNotContain ("WindowBuy", Screen);

		// Back on colour 0, the buy window asks for the car's own price. OnBuy takes 5000 of the
		// 5600, leaving 600, and makes car 1 current.
		Do ("ColorToggle0 OnClick", "CarViewer SelectCar");
		Assert.Contains ("BuyMessageLabel: Buy for *5000?", Screen);
		Do ("CarViewer OnBuy");

		Assert.Equal (600, GameData.Instance.totalCoins);
		Assert.Equal (1, Cars.m_currentCar);
		Assert.Contains ("CarSelectLabel: Selected", Screen);
		Assert.Contains ("ShopCoinsLabel: *600", Screen);
		Assert.DoesNotContain ("WindowBuy", Screen);
		// After the short wait the player carries the bought car's Pickup clone, and the earlier
		// Roadster clone is gone.
		Wait (0.1f);
		Assert.NotNull (Player.transform.Find ("Pickup(Clone)"));
		Assert.Null (Player.transform.Find ("Roadster(Clone)"));

		// Skin 1 of the now owned car is bought with the remaining 600, which brings the balance
		// to 0.
		Do ("ColorToggle1 OnClick");
		Assert.Contains ("CarSelectLabel: Tap to buy", Screen);
		Do ("CarViewer SelectCar", "CarViewer OnBuy");
		Assert.Equal (0, GameData.Instance.totalCoins);
		Assert.Equal (1, Cars.m_currentSkin);

		// Car 0 is owned but not current, so it offers "Tap to select". After OnHome and Restart,
		// the skin unlock and current car index 1 must still hold.
		Do ("CarViewer PreviousCar");
		Assert.Contains ("CarSelectLabel: Tap to select", Screen);
		Do ("GUIManager OnHome");
		Restart ();
		Assert.True (Cars.m_cars[1].m_skins[1].m_unlocked);
		Assert.Equal (1, Cars.m_currentCar);
	}

	[Fact]
	public void TooFewNutsForACarAsksForTheStore ()
	{
		// There is no Returning call here, so the balance is the scene's starting one. It is too
		// small for the car that PreviousCar shows, so SelectCar opens the "Not enough nuts!"
		// window instead of a price.
		Do ("GUIManager OnGarage", "GUIManager OnCars", "CarViewer PreviousCar", "CarViewer SelectCar");
		Assert.Contains ("BuyHeadlineLabel: Not enough nuts!", Screen);
		Do ("CarViewer OnCancel");
		Assert.DoesNotContain ("WindowBuy", Screen);

		// Confirming in that window buys nothing. It switches to the store page, and car 2 stays
		// locked.
		Do ("CarViewer SelectCar", "CarViewer OnBuy");
		Assert.Contains ("PageStore", Screen);
		Assert.False (Cars.m_cars[2].m_unlocked);
	}

	[Fact]
	public void BoostsAreBoughtAndUpgradedByTwoTaps ()
	{
		// With 2100 nuts, revive at 1500 leaves 600, and a nitro upgrade to level 1 at 500 leaves
		// 100. Both numbers match the assertions below.
		Returning (d => { d.totalCoins = 2100; });
		Do ("GUIManager OnGarage", "GUIManager OnBoosts", "ShopItemRevive OnSelect");
		// m_shopItems[1] is the revive entry, and its buy button is enabled because 2100 covers
		// the price.
		Assert.True (GUIManager.Instance.m_shopItems[1].buttonBuy.isEnabled);
		Do ("ShopItemRevive OnBuy");
		Assert.Equal (1, GameData.Instance.revive);
		Assert.Contains ("ShopItemReviveAmount: You have: 1", Screen);
		Assert.Contains ("ShopCoinsLabel: *600", Screen);

		// The first tap on an upgrade only asks "Upgrade?" and keeps level 0. The second tap pays
		// and raises the level.
		Do ("UpgradeNitro OnClick");
		Assert.Contains ("UpgradeNitroLabel: Upgrade?", Screen);
		Assert.Equal (0, GameData.Instance.powerUpValues[1].level);
		Do ("UpgradeNitro OnClick");
		Assert.Equal (1, GameData.Instance.powerUpValues[1].level);
		Assert.Equal (100, GameData.Instance.totalCoins);
		// After the upgrade, the labels move to the next step's duration and cost, and the level
		// bar reads 0.4 to three decimals.
		Assert.Contains ("PowerUpNitroDuration: 9 sec", Screen);
		Assert.Contains ("PowerUpNitroCost: 1000", Screen);
		Assert.Equal (0.4f, Find ("PowerUpNitro").GetComponent<ShopItemPowerUp> ().level.value, 3);

		// With 100 nuts left, the headstart item (1000) has its buy button disabled, and a buy
		// attempt leaves headstart at 0.
		Do ("ShopItemHeadstart OnSelect");
		Assert.False (GUIManager.Instance.m_shopItems[0].buttonBuy.isEnabled);
		Do ("ShopItemHeadstart OnBuy", "ShopItemHeadstart OnDeselect");
		Assert.Equal (0, GameData.Instance.headstart);
		// Restart shows that both the upgrade and the revive were saved.
		Restart ();
		Assert.Equal (1, GameData.Instance.powerUpValues[1].level);
		Assert.Equal (1, GameData.Instance.revive);
	}

	[Fact]
	public void AnUpgradeTapOnAnotherItemMovesTheFocusAndTheTopLevelIsFull ()
	{
		// Entry 0 belongs to the bomb, since UpgradeBomb raises it below, and it starts at level 3
		// of 4.
		Returning (d => { d.totalCoins = 9000; d.powerUpValues[0].level = 3; });
		// Tapping Magnet and then Bomb moves the pending question to Bomb without paying for
		// Magnet. powerUpValues[3] staying at 0 shows this.
		Do ("GUIManager OnGarage", "GUIManager OnBoosts", "UpgradeMagnet OnClick", "UpgradeBomb OnClick");
		Assert.Equal (0, GameData.Instance.powerUpValues[3].level);
		// A second Bomb tap in a row pays: level 3 goes to 4 for 9000 - 5000 = 4000 nuts.
		Do ("UpgradeBomb OnClick");
		Assert.Equal (4, GameData.Instance.powerUpValues[0].level);
		Assert.Equal (5000, GameData.Instance.totalCoins);
		Assert.Contains ("PowerUpBombCost: Full", Screen);
		Assert.Contains ("PowerUpBombDuration: 90 m", Screen);
		// At level 4 the item reads "Full" and its buy button is disabled. The further upgrade and
		// buy taps below change neither the level nor the 5000 balance.
		Do ("GUIManager OnBoosts", "ShopItemBomb OnSelect");
		Assert.Contains ("ShopItemBombCost: Full", Screen);
		Assert.False (GUIManager.Instance.m_shopItems[5].buttonBuy.isEnabled);

		Do ("UpgradeBomb OnClick", "UpgradeBomb OnClick", "ShopItemBomb OnBuy");
		Assert.Equal (4, GameData.Instance.powerUpValues[0].level);
		Assert.Equal (5000, GameData.Instance.totalCoins);
	}

	[Fact]
	public void TheStoreShowsPricesAndTheUnpaidStandInCreditsNothing ()
	{
		// 42 nuts and one revive are set so that the final checks can show that nothing was
		// credited.
		Returning (d => { d.totalCoins = 42; d.revive = 1; });
		Do ("GUIManager OnGarage", "GUIManager OnStore");
		Assert.Contains ("NutPackage1Cost: $0.99", Screen);
		Assert.Contains ("NutPackage3Amount: 30000", Screen);
		Assert.Contains ("RemoveAdsCostLabel: $0.99", Screen);

		// Buying shows "Contacting store..." but no purchase completes, so the info screen closes
		// with nothing credited.
		Do ("UnibillController OnBuyNuts3");
		Assert.Contains ("InfoLabel: Contacting store...", Screen);
		Wait (0.1f);
		Assert.DoesNotContain ("InfoScreen", Screen);
		Do ("UnibillController OnRemoveAds", "GUIManager OnMoreCoins");
		// Do returns this text when no on-screen button would send the message, so OnRevive cannot
		// be reached from this page.
		Assert.Equal ("no button on the screen sends OnRevive to GUIManager", Do ("GUIManager OnRevive"));
		// After a long wait no info screen remains, and the balance, revive count and premium flag
		// are all unchanged.
		Wait (16);
		Assert.DoesNotContain ("InfoScreen", Screen);
		Assert.Equal (42, GameData.Instance.totalCoins);
		Assert.Equal (1, GameData.Instance.revive);
		Assert.False (GameData.Instance.isPremium);

		// A restore with nothing bought reports that nothing was found, and the message is gone
		// after three seconds.
		Do ("UnibillController OnRestorePurchases");
		Wait (0.1f);
		Assert.Contains ("InfoLabel: Found no purchases to restore", Screen);
		Wait (3);
		Assert.DoesNotContain ("InfoScreen", Screen);
	}

	[Fact]
	public void ACompletedPurchaseCreditsNutsOrRemovesAds ()
	{
		Do ("GUIManager OnGarage", "GUIManager OnStore", "UnibillController OnBuyNuts2");
		// Completing the nuts2 product puts 12000 both into GameData and into the Nuts currency
		// balance, and the result shows in the info label and the shop label.
		Unibiller.CompletePurchaseForTest ("com.zallenex.madroaddriver.nuts2");
		Wait (0.1f);
		Assert.Equal (12000, GameData.Instance.totalCoins);
		Assert.Equal (12000, Unibiller.GetCurrencyBalance ("Nuts"));
		Assert.Contains ("InfoLabel: Purchase successfull", Screen);
		Assert.Contains ("ShopCoinsLabel: *12000", Screen);

		// Completing the remove-ads product sets isPremium. A later restore reports success and
		// hides the remove-ads button.
		Unibiller.CompletePurchaseForTest ("com.zallenex.madroaddriver.removeads");
		Wait (0.1f);
		Assert.True (GameData.Instance.isPremium);
		Do ("UnibillController OnRestorePurchases");
		Wait (0.1f);
		Assert.Contains ("InfoLabel: Restored purchases", Screen);
		Assert.False (GUIManager.Instance.shopRemoveAdsGO.activeSelf);

		// Restart shows that the nuts and the premium flag were both saved.
		Restart ();
		Assert.Equal (12000, GameData.Instance.totalCoins);
		Assert.True (GameData.Instance.isPremium);
	}
}
