/*
 * Runs the game's NGUI interface from one persistent component: the menus, the garage shop, the
 * pause and score screens, the revive offer and the in-play HUD. GameManager's static events
 * (play, resume, game over, score screen, main menu, power-up pickup, multiplier) call into this
 * class. Its button handlers answer by toggling panels and posting named events to gameManagerFSM,
 * so the FSM and this UI step through the game's states together. Shop, option and progress data
 * live in GameData.Instance; it is read to paint labels and written when the player buys, toggles
 * or resets. Several coroutines are started by name so they can be stopped by name, and OnGameOver
 * stops every coroutine at once.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GUIManager : MonoBehaviour
{
	public delegate void ButtonDownEvent();
	/// <summary>
	/// Raised by OnPowerUp after a power-up is spent, so listeners can apply its effect.
	/// </summary>
	public static event ButtonDownEvent onPowerUpActivated;
		
	/// <summary>
	/// Set in Awake by the first instance; other code reaches the UI through this field.
	/// </summary>
	public static GUIManager Instance = null;
	
	public GameObject tapControls;
	public GameObject tapControlsAlternative;
	public GameObject headsUpDisplay;

	public GameObject mainMenu;
	public GameObject windowQuit;
	
	public GameObject pauseMenu;
	public GameObject optionsPanel;
	public GameObject scoreScreen;

	public GameObject frameBorder;
	
	public GameObject garagePanel;
	public GameObject pageCars;
	public GameObject pageBoosts;
	public GameObject pageStore;

	public GameObject buttonPowerUp;
	public GameObject buttonPowerUpImage;
	public GameObject buttonPowerUpAlternative;
	public GameObject buttonPowerUpAlternativeImage;
	
	public UILabel distanceLabel;
	public UILabel multiplierLabel;
	public UILabel pointsLabel;
	public UILabel gearUpLabel;
	public UILabel countdownLabel;
	public UILabel powerUpAmountLabel;
	public UILabel powerUpInfoLabel;
	
	public CarController player;
	public UIToggle musicToggle;
	public UIToggle soundToggle;

	public UISprite buttonControlsA;
	public UISprite buttonControlsB;
	public UISprite controlsASprite;
	public UISprite controlsBSprite;
	
	public GameObject optionsGameCenterButton;
	public GameObject continueWindow;
	public GameObject creditsScreen;
	public UILabel costLabel;
	public UILabel creditLabel;
	public UILabel continueTimerLabel;
	public UISprite continueTimer;
	public UILabel scoreScreenPointsLabel;
	public UILabel scoreScreenDistanceLabel;
	public UILabel scoreScreenScoreLabel;
	public UILabel scoreScreenHighscoreLabel;
	public UILabel scoreScreenTotalPointsLabel;
	public UILabel scoreScreenBestLabel;
	public UILabel highscoreLabel;
	public UILabel totalCoinsLabel;
	public UILabel shopCoinsLabel;
	public UILabel mainMenuBuyableShopItemsLabel;
	public UILabel mainMenuGarageLabel;
	public UILabel shopRemoveAdsCostLabel;
	public GameObject shopRemoveAdsGO;
	public GameObject loadingScreen;
	public UILabel infoScreenLabel;
	
	public UISprite gameCenterLogin;
	public UISprite optionsGameCenterIcon;
	public UILabel gameCenterLeaderboardLabel;
	
	public UISlider powerUpTimer;
	public UISprite frameBorderTop;
	public UISprite frameBorderBottom;
	
	public UITexture screenCapture;

	private Texture2D m_FadeTexture;
	
	private GameObject m_SnapshotGO;
	private Texture2D m_Snapshot;
	
	/// <summary>
	/// Looked up once at the end of Start.
	/// </summary>
	private CarManager carManager;
	/// <summary>
	/// The sprite on whichever power-up button the current control scheme uses. OnConfigureControls
	/// sets it, and SetPowerUpSprite writes to it, so OnConfigureControls must run before any
	/// power-up is shown.
	/// </summary>
	private UISprite buttonPowerUpSprite;
	private int totalScore = 0;
	/// <summary>
	/// Price of a revive in the current run. It is reset to 1000 in OnStartGame and doubled on each
	/// revive: 1000, then 2000, then 4000.
	/// </summary>
	private int continueCost;
	
	public ShopItem[] m_shopItems;
	public ShopItemNutPackage[] shopNutPackages;

	
	/// <summary>
	/// Filled in Start from the garage hierarchy. Its index i matches powerUpValues[i] and the
	/// ButtonIntValue given to item i's upgrade button.
	/// </summary>
	private ShopItemPowerUp[] shopItemPowerUpArray;

	/// <summary>
	/// Written by GetBuyableShopItems and then read by OnEnterMainMenu for the badge count.
	/// </summary>
	private int buyableShopItems = 0;
	
	void Awake()
	{
		// A later copy destroys its own component so that Instance keeps pointing at the first
		// one.
		if(Instance != null) {
			Destroy(this);
		} else {
			Instance = this;
		}
		
		DontDestroyOnLoad(this);
	}
	
	void Start()
	{
		gameCenterLogin.spriteName = "googleplus";
		optionsGameCenterIcon.spriteName = "googleplus";
		// Chooses between the login sprite and the leaderboard label before the menus are shown.
		UpdateGameCenterButton();
		
		// Activates the panel for the saved control scheme and binds buttonPowerUpSprite before
		// anything shows a power-up.
		OnConfigureControls();
				
		// The garage must be active here: GetComponentsInChildren on the next line finds only active
		// objects, and the shop items live inside the garage.
		NGUITools.SetActive(garagePanel, true);
				 
		// The order of this array, the items' order in the garage, is the order used for the
		// powerUpValues indices in UpdateShopItem(int) and OnShopItemBuy(int).
		shopItemPowerUpArray = garagePanel.GetComponentsInChildren<ShopItemPowerUp>();
		for(int i = 0; i < shopItemPowerUpArray.Length; i++) {
			// The index is the button's position in shopItemPowerUpArray. It is what
			// OnShopItemBuy(int) later receives for that item.
			shopItemPowerUpArray[i].buttonUpgrade.GetComponentInChildren<ShopItemButton>().ButtonIntValue = i;
		}
		
		UpdateShopItems();
		
		// A 1x1 white texture gives iTween's camera fade a plain colour to draw over the screen.
		// The CameraFadeFrom calls in OnEnterPlay and BulletTime use it.
		m_FadeTexture = new Texture2D(1, 1);
		m_FadeTexture.SetPixel(0, 0, Color.white);
		m_FadeTexture.Apply();

		iTween.CameraFadeAdd(m_FadeTexture);

		NGUITools.SetActive(mainMenu, true);
		NGUITools.SetActive(pauseMenu, false);
		NGUITools.SetActive(scoreScreen, false);
		NGUITools.SetActive(optionsPanel, false);
		// The garage was only switched on so its items could be gathered and painted above. It is
		// hidden again so the game starts on the main menu alone.
		NGUITools.SetActive(garagePanel, false);
		
		HideControls();
		
		carManager = FindObjectOfType<CarManager>();
	}
	
	void OnEnable()
	{
		// The events are static, so OnDisable must remove each handler. Without that, a disabled
		// or destroyed manager would still be called.
		GameManager.onScoreScreen += OnEnterScore;
		GameManager.onEnterMainMenu += OnEnterMainMenu;
		GameManager.onEnterPlay += OnEnterPlay;
		GameManager.onResume += OnEnterResume;
		GameManager.onPowerUpPickedUp += OnPowerUpPickedUp;
		GameManager.onGameOver += OnGameOver;
		GameManager.onMultiplierUp += OnMultiplierUp;
	}
	
	void OnDisable()
	{
		GameManager.onScoreScreen -= OnEnterScore;
		GameManager.onEnterMainMenu -= OnEnterMainMenu;
		GameManager.onEnterPlay -= OnEnterPlay;
		GameManager.onResume -= OnEnterResume;
		GameManager.onPowerUpPickedUp -= OnPowerUpPickedUp;
		GameManager.onGameOver -= OnGameOver;
		GameManager.onMultiplierUp -= OnMultiplierUp;
	}
	
	/// <summary>
	/// Refreshes the HUD every 0.2 s for as long as the game state stays gamePlaying, and ends by
	/// itself once the state changes. OnEnterPlay, OnEnterResume, OnResume and OnRevive each start
	/// it. OnGameOver's StopAllCoroutines also ends it.
	/// </summary>
	private IEnumerator UpdateGUI()
	{
		while(GameManager.currentState == GameManager.GameStates.gamePlaying) {
			if (this.distanceLabel != null) {
				// For example, 1.5 miles displays as "1.50mi".
				this.distanceLabel.text = GameManager.miles.ToString ("0.00") + "mi";
			}
			
			if (this.multiplierLabel != null) {
				this.multiplierLabel.text = GameManager.multiplier.ToString ("0") + "x";
			}

			if (this.pointsLabel != null) {
				this.pointsLabel.text = GameManager.coins.ToString("n0");
			}

			yield return new WaitForSeconds(0.2f);
		}
	}
		
	public void UpdateGameCenterButton()
	{
		// With auto-login on, the leaderboard label takes the place of the login button.
		if(GameData.Instance.autoLogin) {
			gameCenterLogin.gameObject.SetActive(false);
			gameCenterLeaderboardLabel.gameObject.SetActive(true);
		} else {
			gameCenterLogin.gameObject.SetActive(true);
			gameCenterLeaderboardLabel.gameObject.SetActive(false);
		}
	}	
	
	#region Shop
	
	/// <summary>
	/// Adds 10000 coins and updates only the in-play coin label. It does not call Save.
	/// </summary>
	void OnMoreCoins () {
		GameData.Instance.totalCoins += 10000;
		this.totalCoinsLabel.text = "*"+GameData.Instance.totalCoins.ToString();
	}
	
	private void UpdateShopItems()
	{
		// Repaints every ShopItem through the ShopItem overload, then the shop's coin label.
		foreach(ShopItem i in m_shopItems) {
			UpdateShopItem(i);
		}
		shopCoinsLabel.text = "*" + GameData.Instance.totalCoins.ToString();
	}

	/// <summary>
	/// Counts the upgrades and consumables that the player can afford now. A power-up counts if its
	/// Cost is non-zero (zero means fully upgraded) and at most totalCoins. Headstart and Revive
	/// each add one more if affordable, so the result ranges from 0 to powerUpValues.Length + 2.
	/// For example, with 500 coins and power-up costs 300, 0, 800 and 450, two power-ups count.
	/// </summary>
	private int GetBuyableShopItems()
	{
		buyableShopItems = 0;

		for(int i = 0; i < GameData.Instance.powerUpValues.Length; i++) {
			if (GameData.Instance.powerUpValues[i].Cost != 0 && GameData.Instance.powerUpValues[i].Cost <= GameData.Instance.totalCoins) {
				buyableShopItems++;
			}
		}

		if (GameData.Instance.HeadstartCost <= GameData.Instance.totalCoins) {
			buyableShopItems++;
		}
		
		if (GameData.Instance.ReviveCost <= GameData.Instance.totalCoins) {
			buyableShopItems++;
		}
		
		return buyableShopItems;
	}

	/// <summary>
	/// Repaints the garage upgrade row at itemNumber from powerUpValues[itemNumber]. Item 0's
	/// Duration is shown in metres and all others in seconds.
	/// </summary>
	private void UpdateShopItem(int itemNumber) {

		shopItemPowerUpArray[itemNumber].amount.text = GameData.Instance.powerUpValues[itemNumber].Amount.ToString()+"x";
		
		if (itemNumber == 0) {
			shopItemPowerUpArray[itemNumber].duration.text = GameData.Instance.powerUpValues[itemNumber].Duration.ToString()+" m";
		} else {
			shopItemPowerUpArray[itemNumber].duration.text = GameData.Instance.powerUpValues[itemNumber].Duration.ToString()+" sec";
		}
		
		if (GameData.Instance.powerUpValues[itemNumber].Cost == 0) {
			shopItemPowerUpArray[itemNumber].cost.text = "Full";
		} else { 
			shopItemPowerUpArray[itemNumber].cost.text = GameData.Instance.powerUpValues[itemNumber].Cost.ToString();
		}
		
		// Level bar fill is (level + 1) / 5, so level 0 shows 0.2 and level 4 shows a full bar.
		shopItemPowerUpArray[itemNumber].level.value = (GameData.Instance.powerUpValues[itemNumber].level+1)/5.0f;

		// A focused row is one waiting for its confirming second tap (see OnShopItemBuy(int)). It
		// is shown with the "Upgrade?" prompt and an orange button. Other rows only get their
		// colour reset here.
		if (shopItemPowerUpArray[itemNumber].HasFocus) {
			shopItemPowerUpArray[itemNumber].buttonUpgrade.GetComponentInChildren<UILabel>().text = "Upgrade?";
			shopItemPowerUpArray[itemNumber].buttonUpgrade.GetComponentInChildren<UISprite>().color = new Color32(255, 192, 0, 255);
		} else {
			shopItemPowerUpArray[itemNumber].buttonUpgrade.GetComponentInChildren<UISprite>().color = new Color32(255, 236, 195, 255);
		}
	}

	/// <summary>
	/// Repaints a ShopItem card by type. The power-up cases use fixed powerUpValues slots: Bomb 0,
	/// Nitro 1, Slowdown 2, Magnet 3. Headstart and Revive show the owned count and a price. Any
	/// other type leaves the card unchanged.
	/// </summary>
	private void UpdateShopItem(ShopItem item)
	{
		switch(item.type) {
		case ShopItem.Type.Headstart:
			item.amount.text = "You have: " + GameData.Instance.headstart.ToString();
			item.cost.text = "*"+GameData.Instance.HeadstartCost.ToString();
			break;
		case ShopItem.Type.Revive:
			item.amount.text = "You have: " + GameData.Instance.revive.ToString();
			item.cost.text = "*"+GameData.Instance.ReviveCost.ToString();
			break;
		case ShopItem.Type.Magnet:
			// A Cost of 0 marks a fully upgraded power-up and is displayed as "Full".
			if (GameData.Instance.powerUpValues[3].Cost == 0) {
				item.cost.text = "Full";
			} else {
				item.cost.text = "*"+GameData.Instance.powerUpValues[3].Cost.ToString();
			}
			item.description.text = "Attract nuts for "+GameData.Instance.powerUpValues[3].Duration.ToString()+" seconds";
			item.level.value = (GameData.Instance.powerUpValues[3].level+1)/5.0f;
			break;
		case ShopItem.Type.Nitro:
			if (GameData.Instance.powerUpValues[1].Cost == 0) {
				item.cost.text = "Full";
			} else {
				item.cost.text = "*"+GameData.Instance.powerUpValues[1].Cost.ToString();
			}
			item.description.text = "Unstoppable for "+GameData.Instance.powerUpValues[1].Duration.ToString()+" seconds";
			item.level.value = (GameData.Instance.powerUpValues[1].level+1)/5.0f;
			break;
		case ShopItem.Type.Slowdown:
			if (GameData.Instance.powerUpValues[2].Cost == 0) {
				item.cost.text = "Full";
			} else {
				item.cost.text = "*"+GameData.Instance.powerUpValues[2].Cost.ToString();
			}
			item.description.text = "Slow motion for "+GameData.Instance.powerUpValues[2].Duration.ToString()+" seconds";
			item.level.value = (GameData.Instance.powerUpValues[2].level+1)/5.0f;
			break;
		case ShopItem.Type.Bomb:
			if (GameData.Instance.powerUpValues[0].Cost == 0) {
				item.cost.text = "Full";
			} else {
				item.cost.text = "*"+GameData.Instance.powerUpValues[0].Cost.ToString();
			}
			item.description.text = "Destroy all within "+GameData.Instance.powerUpValues[0].Duration.ToString()+" meters";
			item.level.value = (GameData.Instance.powerUpValues[0].level+1)/5.0f;
			break;
		default:
			break;
		}
	}

	/// <summary>
	/// Works like an accordion: any other focused item is collapsed first, then this one expands.
	/// Its buy button is enabled only if GameData.CanBuyItem allows the purchase.
	/// </summary>
	public void OnShopItemSelect(ShopItem item)
	{
		foreach(ShopItem i in m_shopItems) {
			if(i.HasFocus) {
				OnShopItemDeselect(i);
			}
		}
		
		item.buttonBuy.gameObject.SetActive(true);
		item.description.gameObject.SetActive(true);
		item.buttonOpen.SetActive(false);
		
		if(GameData.Instance.CanBuyItem(item.type)) {
			item.buttonBuy.isEnabled = true;
		} else {
			item.buttonBuy.isEnabled = false;
		}
		
		// The TweenHeight components grow the card so the description and buy button fit.
		TweenHeight[] tweens = item.GetComponentsInChildren<TweenHeight>();
		foreach(TweenHeight tween in tweens) {
			tween.PlayForward();
		}

		item.HasFocus = true;
	}
	
	/// <summary>
	/// Collapses the card with an animated reverse tween. HasFocus is not changed here.
	/// </summary>
	public void OnShopItemDeselect(ShopItem item)
	{
		TweenHeight[] tweens = item.GetComponentsInChildren<TweenHeight>();
		foreach(TweenHeight tween in tweens) {
			tween.PlayReverse();
		}

		item.buttonBuy.gameObject.SetActive(false);
		item.description.gameObject.SetActive(false);
		item.buttonOpen.SetActive(true);
	}
	
	/// <summary>
	/// Collapses a card at once by sampling its tweens at the start, with no animation. OnBoosts
	/// and OnGarage use it so the boosts page always opens with every card closed.
	/// </summary>
	private void OnShopItemClose(ShopItem item)
	{
		TweenHeight[] tweens = item.GetComponentsInChildren<TweenHeight>();
		foreach(TweenHeight tween in tweens) {
			tween.Sample(0.0f, false);
		}

		item.buttonBuy.gameObject.SetActive(false);
		item.description.gameObject.SetActive(false);
		item.buttonOpen.SetActive(true);
	}
	
	/// <summary>
	/// Makes no change to GameData itself. It repaints the card and the coin label from GameData
	/// and re-checks CanBuyItem, so the buy button turns off once the player can no longer afford
	/// another.
	/// </summary>
	public void OnShopItemBuy(ShopItem item)
	{
		SoundManager.PlaySFX(SoundManager.Load("ui-click"));
		UpdateShopItem(item);
		
		if(GameData.Instance.CanBuyItem(item.type)) {
			item.buttonBuy.isEnabled = true;
		} else {
			item.buttonBuy.isEnabled = false;
		}
		
		shopCoinsLabel.text = "*"+GameData.Instance.totalCoins.ToString();
	}
		
	/// <summary>
	/// Upgrades the garage power-up at index buttonIntValue in two taps. Nothing happens unless the
	/// player can pay and the level is below maxPowerUpLevels - 1. The first tap clears focus on
	/// every row and focuses this one. The second tap on the focused row pays, raises the level,
	/// drops focus and saves.
	/// </summary>
	public void OnShopItemBuy(int buttonIntValue)
	{

		if (GameData.Instance.powerUpValues[buttonIntValue].Cost <= GameData.Instance.totalCoins && GameData.Instance.powerUpValues[buttonIntValue].level < (GameData.Instance.maxPowerUpLevels-1)) {
			if (shopItemPowerUpArray[buttonIntValue].HasFocus) {
			GameData.Instance.totalCoins -= 	GameData.Instance.powerUpValues[buttonIntValue].Cost;
			// Debits the billing library's "Nuts" balance by the same amount as the local coin
			// total, so the two totals stay in step.
			Unibiller.DebitBalance("Nuts", GameData.Instance.powerUpValues[buttonIntValue].Cost);

			shopCoinsLabel.text = "*"+GameData.Instance.totalCoins.ToString();
			GameData.Instance.powerUpValues[buttonIntValue].level++;

			shopItemPowerUpArray[buttonIntValue].HasFocus = false;

			// Save runs after the coins and the level have both changed, so both are stored
			// together.
			GameData.Instance.Save();

			} else {
				
				// count walks in step with the foreach so that powerUpValues[count] belongs to row
				// i.
				int count = 0;
				foreach(ShopItemPowerUp i in shopItemPowerUpArray) {
					i.HasFocus = false;
					i.buttonUpgrade.GetComponentInChildren<UISprite>().color = new Color32(255, 236, 195, 255);
					if (GameData.Instance.powerUpValues[count].Cost == 0) {
					i.cost.text = "Full";
					} else {
						i.cost.text = GameData.Instance.powerUpValues[count].Cost.ToString();
					}
					count++;}
				// Focus is set after the loop has cleared every row, so exactly one row ends up
				// focused.
				shopItemPowerUpArray[buttonIntValue].HasFocus = true;
			}
			
		// Runs on both tap paths to repaint the touched row: the "Upgrade?" prompt after the first
		// tap, or the new level and cost after a purchase.
		UpdateShopItem(buttonIntValue);
		}
	}
	
	// Nut Package
	
	public void UpdateNutPackages()
	{

		// Prices come from the billing library only once it is initialised; until then every price
		// reads "N/A". Both branches use indices 0 to 2, so shopNutPackages needs at least three
		// entries.
		if(Unibiller.Initialised) {
			shopRemoveAdsCostLabel.text = Unibiller.GetPurchasableItemById("com.zallenex.madroaddriver.removeads").localizedPriceString;

			shopNutPackages[0].costLabel.text = Unibiller.GetPurchasableItemById("com.zallenex.madroaddriver.nuts1").localizedPriceString;
			shopNutPackages[0].amountLabel.text = shopNutPackages[0].nutAmount.ToString();
			
			shopNutPackages[1].costLabel.text = Unibiller.GetPurchasableItemById("com.zallenex.madroaddriver.nuts2").localizedPriceString;
			shopNutPackages[1].amountLabel.text = shopNutPackages[1].nutAmount.ToString();
			
			shopNutPackages[2].costLabel.text = Unibiller.GetPurchasableItemById("com.zallenex.madroaddriver.nuts3").localizedPriceString;
			shopNutPackages[2].amountLabel.text = shopNutPackages[2].nutAmount.ToString();
		} else {
			shopRemoveAdsCostLabel.text = "N/A";
			shopNutPackages[0].costLabel.text = "N/A";
			shopNutPackages[1].costLabel.text = "N/A";
			shopNutPackages[2].costLabel.text = "N/A";		
		}
	}
	
	/// <summary>
	/// Indexes shopNutPackages directly, so an id outside the array throws.
	/// </summary>
	public int GetNutAmount(int id)
	{
		return shopNutPackages[id].nutAmount;
	}

	
	#endregion
	
	/// <summary>
	/// OnCars, OnBoosts and OnStore act as tabs: each one leaves exactly one of the three garage
	/// pages active.
	/// </summary>
	public void OnCars()
	{
		SoundManager.PlaySFX(SoundManager.Load("ui-click"));
		pageCars.SetActive(true);
		pageBoosts.SetActive(false);
		pageStore.SetActive(false);
	}
	
	public void OnBoosts()
	{
		SoundManager.PlaySFX(SoundManager.Load("ui-click"));
		pageCars.SetActive(false);
		pageBoosts.SetActive(true);
		pageStore.SetActive(false);
		// Repaints from GameData before the cards are shown, then snaps each card closed.
		UpdateShopItems();
		foreach(ShopItem i in m_shopItems) {
			OnShopItemClose(i);
		}
	}

	public void OnStore()
	{
			SoundManager.PlaySFX(SoundManager.Load("ui-click"));
			pageCars.SetActive(false);
			pageBoosts.SetActive(false);
			pageStore.SetActive(true);
		if (GameData.Instance.isPremium == true){	
			this.shopRemoveAdsGO.SetActive(false);
		} else {
			this.shopRemoveAdsGO.SetActive(true);
		}		
		// Repositions the grid after the remove-ads entry is shown or hidden, so the remaining
		// store entries close up around it.
		this.pageStore.GetComponent<UIGrid>().Reposition();
		
		UpdateNutPackages();

	}
	
	public void ShowInfoScreen (string message)
	{
		this.loadingScreen.SetActive(true);
		this.infoScreenLabel.text = message;
	}
	
	public void HideInfoScreen (float delay)
	{
		// Schedules HideInfoScreen by name, delay seconds from now.
		Invoke("HideInfoScreen", delay);
	}
	
	public void HideInfoScreen ()
	{
		this.loadingScreen.SetActive(false);
	}
	
	public void UpdateShopUI () 
	{
		shopCoinsLabel.text = "*"+GameData.Instance.totalCoins;	
	}
	
	#region Options
	
	public void OnToggleMusic()
	{
		SoundManager.PlaySFX(SoundManager.Load("ui-click"));
		// Applies the toggle's new value to the sound system and to GameData. It is stored when
		// OnClose calls SavePlayerPrefs.
		if(musicToggle.value) {
			SoundManager.MuteMusic(false);
			GameData.Instance.playMusic = true;
		} else {
			SoundManager.MuteMusic(true);
			GameData.Instance.playMusic = false;
		}
	}
	
	public void OnToggleSound()
	{
		SoundManager.PlaySFX(SoundManager.Load("ui-click"));
		if(soundToggle.value) {
			SoundManager.MuteSFX(false);
			GameData.Instance.playSounds = true;
		} else {
			SoundManager.MuteSFX(true);
			GameData.Instance.playSounds = false;
		}
	}
	
	public void OnClose()
	{
		SoundManager.PlaySFX(SoundManager.Load("ui-back"));
		NGUITools.SetActive(optionsPanel, false);
		// Prefs are written as the panel closes, so the music and sound choices made while it was
		// open are kept.
		GameData.Instance.SavePlayerPrefs();
		GameManager.gameManagerFSM.Fsm.Event("Button Close");
	}

	/// <summary>
	/// Clears highscore, coins, every power-up level and premium status, saves, and clears the
	/// billing library's transactions. Headstart and revive counts are left as they are.
	/// </summary>
	void OnResetHighscore () {
		GameData.Instance.highscore = 0;
		GameData.Instance.totalCoins = 0;
		foreach(PowerUp powerUp in GameData.Instance.powerUpValues) {
			powerUp.level = 0;
		}
		GameData.Instance.isPremium = false;
		GameData.Instance.Save();
		
		Unibiller.clearTransactions();
	}
	
	public void OnCredits()
	{
		creditsScreen.SetActive(true);
	}
	
	public void OnCloseCredits()
	{
		creditsScreen.SetActive(false);
		Debug.Log("Close Credits");
	}
	
	#endregion Options
	
	void OnResume()
	{
		// While the options panel is open, the resume button does nothing.
		if(!NGUITools.GetActive(optionsPanel)) {
			SoundManager.PlaySFX(SoundManager.Load("ui-click"));
			NGUITools.SetActive(pauseMenu, false);
			// Removes the frozen snapshot taken by PauseUI and turns the live camera back on, so
			// the running scene shows again behind the countdown.
			screenCapture.gameObject.SetActive(false);
			
			ShowFrameBorder(false);
			ShowControls();
			
			
			GameManager.Instance.EnableMainCamera(true);

			// The FSM only gets "Button Resume" when Countdown finishes, so play restarts after
			// the 3-2-1 countdown, not at the tap.
			StartCoroutine(Countdown());
			
			// start updateGUI coroutine
			StartCoroutine(UpdateGUI());
		}
	}
	

	    /// <summary>
	    /// Shows 3, 2, 1 for one real second each, then posts "Button Resume". Real time is used
	    /// because WaitForSeconds follows Time.timeScale, which may be frozen while the game is
	    /// paused.
	    /// </summary>
	    private IEnumerator Countdown() {
	        countdownLabel.gameObject.SetActive(true);
	        for (var c = 3; c > 0; c--) {
				if (this.countdownLabel != null) {
					countdownLabel.text = c.ToString("0");
				}

				yield return StartCoroutine(this.WaitForRealSeconds(1.0f));
	        }
	        countdownLabel.gameObject.SetActive(false);
			
			//post event to FSM
			GameManager.gameManagerFSM.Fsm.Event("Button Resume");
	    }
		
		/// <summary>
		/// Waits by polling realtimeSinceStartup each frame, so it still finishes when
		/// Time.timeScale is 0.
		/// </summary>
		private IEnumerator WaitForRealSeconds (float time) {
		    float startTime = Time.realtimeSinceStartup;
		     
		    while (Time.realtimeSinceStartup < startTime + time) {
		        yield return null;
		    }
		}
	
	/// <summary>
	/// Sets the border at once with no animation: full width 1600 when shown, width 0 when hidden.
	/// </summary>
	private void ShowFrameBorder(bool show) {

		if (show) {
			NGUITools.SetActive(frameBorder, true);
			this.frameBorderTop.width = 1600;
			this.frameBorderBottom.width = 1600;
		} else {
			NGUITools.SetActive(frameBorder, false);
			this.frameBorderTop.width = 0;
			this.frameBorderBottom.width = 0;
		}
		
	}
	
	/// <summary>
	/// Animates both border bars between widths 8 and 1600 with SmoothStep over duration seconds,
	/// after an optional scaled-time delay. For example, with duration 1 at t = 0.5 the width is 8
	/// + 0.5 × 1592 = 804. The show path does nothing if the bars are already at width 1500 or
	/// more, and the hide path skips if they are at 100 or less. A zero duration jumps straight to
	/// the end state and sets only the top bar's width.
	/// </summary>
	private IEnumerator AnimateFrameBorder(bool show, float duration, float delay)
	{
		if (delay > 0.0f) {
			yield return new WaitForSeconds(delay);
		}
		
		if (duration > 0.0f) {
			if (show) {
				NGUITools.SetActive(frameBorder, true);
				
				if (this.frameBorderTop.width < 1500) {
					float t = 0.0f;
					while (t <= duration) {
						// SmoothStep clamps its last argument to 0..1, so the final frame, where t
						// can pass duration, still lands exactly on 1600 (or on 8 when hiding).
						t += Time.deltaTime;
						int width = (int)Mathf.SmoothStep(8.0f, 1600.0f, t / duration);
						this.frameBorderTop.width = width;
						this.frameBorderBottom.width = width;
		        		yield return null;
					}
				}
			} else {
				if (this.frameBorderTop.width > 100) {
					float t = 0.0f;
					while (t <= duration) {
						t += Time.deltaTime;
		        		int width = (int)Mathf.SmoothStep(8.0f, 1600.0f, 1.0f - (t / duration));
		        		this.frameBorderTop.width = width;
		        		this.frameBorderBottom.width = width;
		        		yield return null;
					}
				}
				NGUITools.SetActive(frameBorder, false);
			}
		} else {
			if (show) {
				NGUITools.SetActive(frameBorder, true);
				this.frameBorderTop.width = 1600;
			} else {
				NGUITools.SetActive(frameBorder, false);
				this.frameBorderTop.width = 8;
			}
		}
	}
	
	#region Title
	
	private void OnStartGame()
	{
		if(!NGUITools.GetActive(optionsPanel)) {
			NGUITools.SetActive(mainMenu, false);
			NGUITools.SetActive(scoreScreen, false);
			
			screenCapture.gameObject.SetActive(false);
			
			// The border slides away only after 3.5 s and takes 1 s, so the frame stays in place
			// through the start of the run.
			StartCoroutine(this.AnimateFrameBorder(false, 1.0f, 3.5f));
			
			continueCost = 1000;
			
			this.highscoreLabel.text = GameData.Instance.highscore.ToString("n0");
			// The highscore is shown for 2 s and then cleared by HideHighscoreLabel.
			Invoke("HideHighscoreLabel", 2.0f);
			totalCoinsLabel.text = "*" + GameData.Instance.totalCoins.ToString();
			
			GameManager.gameManagerFSM.Fsm.Event("Button Start Game");
		}
	}

	public void OnGarage()
	{
		if(!NGUITools.GetActive(optionsPanel)) {
			SoundManager.PlaySFX(SoundManager.Load("ui-click"));
			
			NGUITools.SetActive(mainMenu, false);
			NGUITools.SetActive(garagePanel, true);
			
			screenCapture.gameObject.SetActive(false);
			
			shopCoinsLabel.text = "*"+GameData.Instance.totalCoins.ToString();
			// The boosts page is refreshed here only if it is already the active tab; OnBoosts
			// handles it when the tab is opened later.
			if (pageBoosts.activeSelf) {
				UpdateShopItems();
				foreach(ShopItem i in m_shopItems) {
					OnShopItemClose(i);
				}
			}
			

			GameManager.gameManagerFSM.Fsm.Event("Button Shop");
		}
	}
	
	public void OnSettings()
	{
		SoundManager.PlaySFX(SoundManager.Load("ui-click"));

		NGUITools.SetActive(optionsPanel, true);
		
		// The toggles are synced from GameData before the panel is used, so OnToggleMusic and
		// OnToggleSound read the saved state.
		if(GameData.Instance.playMusic) {
			musicToggle.value = true;
		} else {
			musicToggle.value = false;
		}
		
		if(GameData.Instance.playSounds) {
			soundToggle.value = true;
		} else {
			soundToggle.value = false;
		}
		
		GameManager.gameManagerFSM.Fsm.Event("Button Options");
		
		// The options login button is shown only with auto-login on and while in the main menu.
		// With auto-login on in any other state, the button keeps whatever state it had before.
		if(GameData.Instance.autoLogin) {
			if(GameManager.currentState == GameManager.GameStates.mainMenu) {
					optionsGameCenterButton.SetActive(true);
			}
		} else {
			optionsGameCenterButton.SetActive(false);
		}
	}
	
	public void OnRate()
	{
		UniRate.Instance.OpenRatePage();
	}
	
	public void OnQuitGame()
	{
		NGUITools.SetActive(windowQuit, true);
	}
	
	public void OnQuitGameYes()
	{
		NGUITools.SetActive(windowQuit, false);
		Application.Quit();
	}
	
	public void OnQuitGameNo()
	{
		NGUITools.SetActive(windowQuit, false);
	}
	
	#endregion Title
	
	private void HideHighscoreLabel()
	{
		this.highscoreLabel.text = string.Empty;
	}
	
	#region GameFlow

	void OnEnterMainMenu()
	{
		this.highscoreLabel.text = GameData.Instance.highscore.ToString("n0");
		totalCoinsLabel.text = "*"+GameData.Instance.totalCoins.ToString();

		// Slides the border back in with no delay.
		StartCoroutine(this.AnimateFrameBorder(true, 1.0f, 0.0f));
						
		// GetBuyableShopItems also stores its count in buyableShopItems, which the next lines
		// print. With nothing affordable, the plain garage label is shown in place of the badge.
		if (GetBuyableShopItems() > 0) {
			this.mainMenuBuyableShopItemsLabel.gameObject.SetActive(true);
			this.mainMenuBuyableShopItemsLabel.text = buyableShopItems.ToString();
			this.mainMenuGarageLabel.gameObject.SetActive(false);
		} else {
			this.mainMenuBuyableShopItemsLabel.gameObject.SetActive(false);
			this.mainMenuGarageLabel.gameObject.SetActive(true);			
		}
	}
	
	void OnEnterPlay()
	{
		ShowControls();
		// Shows whatever power-up GameManager already holds at the start of play, such as a
		// headstart.
		OnPowerUpPickedUp(GameManager.currentPowerUp);
		
		gearUpLabel.gameObject.SetActive(false);
		powerUpInfoLabel.gameObject.SetActive(false);
		powerUpTimer.gameObject.SetActive(false);

		iTween.CameraFadeFrom(iTween.Hash(
			"amount", 0.25f
		));
		StartCoroutine(UpdateGUI());
	}
	
	void OnEnterResume()
	{
		ShowControls();
		StartCoroutine(UpdateGUI());
	}
	
	void OnGameOver()
	{	
		powerUpTimer.gameObject.SetActive(false);
		// Stops every coroutine on this component, including UpdateGUI, any countdown and the
		// power-up timer coroutines, before the end-of-run flow begins.
		StopAllCoroutines();

		// At most one revive is offered per run. If one was already used, or none are owned, the
		// run ends after 2.5 s; otherwise the revive offer is shown.
		if(GameManager.Instance.reviveUsed) {
			StartCoroutine(this.EndContinueCountdown(2.5f));
		} else if(GameData.Instance.revive > 0) {
			// Started by name so that OnRevive and OnDontRevive can stop it with
			// StopCoroutine("ContinueCountdown").
			StartCoroutine("ContinueCountdown");	
		} else {
			StartCoroutine(this.EndContinueCountdown(2.5f));
		}
	}
	
	/// <summary>
	/// Offers a revive for 5 real seconds with the game frozen. After a scaled 1 s wait,
	/// Time.timeScale is set to 0. The remaining seconds and a radial fill are then drawn from
	/// realtimeSinceStartup. If time runs out, the window closes and EndContinueCountdown(0) ends
	/// the run.
	/// </summary>
	private IEnumerator ContinueCountdown()
	{
		yield return new WaitForSeconds(1.0f);
		
		Time.timeScale = 0.0f;
		NGUITools.SetActive(continueWindow, true);
		creditLabel.text = "You have " + GameData.Instance.revive + " left";
		
		UITweener[] tweens = continueTimerLabel.transform.parent.GetComponentsInChildren<UITweener>();
		foreach(UITweener tween in tweens) {
			tween.enabled = true;
			tween.ResetToBeginning();
			tween.PlayForward();
		}
		
		int lastSeconds = 5;
		float startTime = Time.realtimeSinceStartup;
		
		while(Time.realtimeSinceStartup - startTime <= 5.0f)
		{
			float progress = Time.realtimeSinceStartup - startTime;
			// For example, at 0.0 s this shows 5, at 4.3 s it shows 1, and at exactly 5.0 s it
			// shows 0.
			int seconds = 5 - Mathf.FloorToInt(progress);	

	       	// The pulse tweens restart only when the displayed number changes, once per second.
	       	if(lastSeconds != seconds) {
				foreach(UITweener tween in tweens) {
					tween.enabled = true;
					tween.ResetToBeginning();
					tween.PlayForward();
				}
				lastSeconds = seconds;
			}
			
	        this.continueTimerLabel.text = seconds.ToString();
	        // The fill goes from 1 to 0 over the 5 s; for example, 2.5 s gives 0.5.
	        this.continueTimer.fillAmount = 1.0f - (progress / 5.0f);

			yield return null;
		}
		
		this.continueTimerLabel.text = string.Empty;
		this.continueTimer.fillAmount = 0.0f;
		
		foreach(UITweener tween in tweens) {
			tween.enabled = false;
		}
		
		NGUITools.SetActive(continueWindow, false);
			StartCoroutine(this.EndContinueCountdown(0.0f));
	}
	
	/// <summary>
	/// Ends the run: the border is drawn in, then "Game Over" is posted to the FSM one second
	/// later.
	/// </summary>
	private IEnumerator EndContinueCountdown(float delay)
	{
		// timeScale has to be 1 again before the scaled WaitForSeconds calls below. At 0 they
		// would never finish, and "Game Over" would never be posted.
		Time.timeScale = 1.0f;
		
		if(delay > 0.0f) {
			yield return new WaitForSeconds(delay);
		}
		
		
		HideControls();
		StartCoroutine(this.AnimateFrameBorder(true, 1.0f, 0.0f));
		
		yield return new WaitForSeconds(1.0f);
		
		GameManager.gameManagerFSM.Fsm.Event("Game Over");
	}
	
	/// <summary>
	/// Works only while the player owns a revive. It stops the offer countdown, spends one revive,
	/// marks the run so OnGameOver won't offer again, doubles continueCost, and resumes play
	/// through "Continue Game".
	/// </summary>
	public void OnRevive()
	{
		if(GameData.Instance.revive > 0) {
			StopCoroutine("ContinueCountdown");
			GameData.Instance.revive--;
			GameManager.Instance.reviveUsed = true;
			
			continueCost += continueCost;
			NGUITools.SetActive(continueWindow, false);
			
			GameManager.gameManagerFSM.Fsm.Event("Continue Game");
			ShowControls();
			StartCoroutine(UpdateGUI());
		}
	}
	
	/// <summary>
	/// Declining closes the window and ends the run after the same 2.5 s delay as when no revive is
	/// owned.
	/// </summary>
	public void OnDontRevive()
	{
		StopCoroutine("ContinueCountdown");
		NGUITools.SetActive(continueWindow, false);
		StartCoroutine(this.EndContinueCountdown(2.5f));
	}
	
	#endregion
	
	#region ScoreScreen
	
	/// <summary>
	/// Freezes the current view behind a menu. After waiting for end of frame, so the rendered
	/// image is complete, it reads the screen into m_Snapshot. It then shows that image in
	/// screenCapture and turns the main camera off. The texture is created only once, at the screen
	/// size in effect on the first call.
	/// </summary>
	private IEnumerator TakeSnapshot()
	{
		yield return new WaitForEndOfFrame();
		
		if (m_Snapshot == null) {
			m_Snapshot = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
		}
		
		m_Snapshot.ReadPixels(new Rect(0.0f, 0.0f, Screen.width, Screen.height), 0, 0);
		m_Snapshot.Apply();
		
		if (m_Snapshot != null) {
			screenCapture.mainTexture = m_Snapshot;
		}
		
		screenCapture.gameObject.SetActive(true);
		
		GameManager.Instance.EnableMainCamera(false);
		
		yield return null;
	}
	
	/// <summary>
	/// Fills the score screen's labels, hides the controls, and starts AnimateScore. The score
	/// label starts at "0" because AnimateScore counts it up.
	/// </summary>
	private void OnEnterScore()
	{
		screenCapture.gameObject.SetActive(false);
		
		if (this.scoreScreenDistanceLabel != null) {
			this.scoreScreenDistanceLabel.text = GameManager.miles.ToString("n3") + "mi";
		}
		
		if (this.scoreScreenPointsLabel != null) {
			this.scoreScreenPointsLabel.text = "*" + GameManager.coins.ToString("n0");
		}
		
		if (this.scoreScreenTotalPointsLabel != null) {
			this.scoreScreenTotalPointsLabel.text = "*" + GameData.Instance.totalCoins.ToString();
		}
		
		if (this.scoreScreenScoreLabel != null) {
			this.scoreScreenScoreLabel.text = "0";
		}
		
		if (this.scoreScreenBestLabel != null) {
			this.scoreScreenBestLabel.text = "Your best: " + GameData.Instance.highscore.ToString("n0");
		}
		
		if (this.scoreScreenHighscoreLabel != null) {
			this.scoreScreenHighscoreLabel.gameObject.SetActive(false);
		}
		
		HideControls();
		
		StartCoroutine("AnimateScore");
	}
	
	/// <summary>
	/// Counts the score up after the snapshot is in place. The step doubles each tick, so the label
	/// reads 1, 3, 7, 15… (2^n − 1), clamped to the total. For example, a total of 100 shows 1, 3,
	/// 7, 15, 31, 63, 100 over seven 0.05 s ticks. Each tick plays a coin sound 0.05 higher in
	/// pitch, clamped to 0.5..1.5. With a total of 0 or less, the loop is skipped and the label
	/// stays "0".
	/// </summary>
	private IEnumerator AnimateScore()
	{
		yield return StartCoroutine(TakeSnapshot());
		
		NGUITools.SetActive(scoreScreen, true);
		
		int scoreCounter = 0;
		
		int countValue = 1;
		float pitch = 0.0f;
		while(scoreCounter < GameManager.totalScore) {
			scoreCounter = Mathf.Clamp(scoreCounter + countValue, 0, GameManager.totalScore);
			
			scoreScreenScoreLabel.text = scoreCounter.ToString("#,#");
			
			SoundManager.PlaySFX(SoundManager.Load("coinPickup01"), 0.30f, Mathf.Clamp(0.75f + pitch, 0.5f, 1.5f));
			
			countValue += countValue;
			pitch += 0.05f;
			yield return new WaitForSeconds(0.05f);
		}

		yield return new WaitForSeconds(0.5f);
		
		// A new highscore replaces the "Your best" line with the highscore banner and its tween.
		if(GameManager.newHighscore) {
			scoreScreenBestLabel.text = string.Empty;
			scoreScreenHighscoreLabel.gameObject.SetActive(true);
			UITweener tween = scoreScreenHighscoreLabel.GetComponent<UITweener>();
			tween.enabled = true;
			
			tween.ResetToBeginning();
			tween.PlayForward();
			
			SoundManager.PlaySFX(SoundManager.Load("ui-levelUp"));
		}
	}
	
	public void OnHome()
	{
		// Ignored while options are open; otherwise it closes every other panel and returns to the
		// main menu.
		if(!NGUITools.GetActive(optionsPanel)) {
			SoundManager.PlaySFX(SoundManager.Load("ui-back"));
			
			NGUITools.SetActive(scoreScreen, false);
			NGUITools.SetActive(pauseMenu, false);
			NGUITools.SetActive(garagePanel, false);
			NGUITools.SetActive(mainMenu, true);
			
			screenCapture.gameObject.SetActive(false);
			
			HideControls();
			
			GameManager.gameManagerFSM.Fsm.Event("Button Home");
		}
	}
	
	#endregion
	
	#region CarControlSelection
	
	/// <summary>
	/// Applies GameData.controlScheme: 0 uses tapControls and buttonPowerUpImage, and 1 uses
	/// tapControlsAlternative and buttonPowerUpAlternativeImage. Any other value changes nothing.
	/// It rebinds buttonPowerUpSprite, redraws the held power-up on the new button, anchors the
	/// amount label to it, and highlights the chosen option. Outside play the new controls are
	/// hidden again at once.
	/// </summary>
	private void OnConfigureControls()
	{
		switch(GameData.Instance.controlScheme) {
			case 0:
				NGUITools.SetActive(tapControls, true);
				NGUITools.SetActive(tapControlsAlternative, false);
				
				buttonPowerUpSprite = buttonPowerUpImage.GetComponent<UISprite>();
				OnPowerUpPickedUp(GameManager.currentPowerUp);
				powerUpAmountLabel.GetComponent<UIAnchor>().container = buttonPowerUpSprite.gameObject;
				
				buttonControlsA.spriteName = "boxSolidRounded";
				controlsASprite.color = Color.black;
				
				buttonControlsB.spriteName = "box";
				controlsBSprite.color = new Color32(255, 236, 195, 255);
				
				if(GameManager.currentState != GameManager.GameStates.gamePlaying) this.HideControls();
				
				break;
			case 1:
				NGUITools.SetActive(tapControls, false);
				NGUITools.SetActive(tapControlsAlternative, true);
				
				buttonPowerUpSprite = buttonPowerUpAlternativeImage.GetComponent<UISprite>();
				OnPowerUpPickedUp(GameManager.currentPowerUp);
								
				powerUpAmountLabel.GetComponent<UIAnchor>().container = buttonPowerUpSprite.gameObject;
				
				buttonControlsA.spriteName = "box";
				controlsASprite.color = new Color32(255, 236, 195, 255);
				
				buttonControlsB.spriteName = "boxSolidRounded";
				controlsBSprite.color = Color.black;
				
				if(GameManager.currentState != GameManager.GameStates.gamePlaying) this.HideControls();
				
				break;
			default:
				break;
		}
	}
	
	/// <summary>
	/// Flips between the two schemes; any value other than 0 becomes 0.
	/// </summary>
	public void OnSwitchControls()
	{
		if(GameData.Instance.controlScheme == 0) {
			GameData.Instance.controlScheme = 1;
		} else {
			GameData.Instance.controlScheme = 0;
		}
		
		OnConfigureControls();
		
		SoundManager.PlaySFX(SoundManager.Load("ui-click"));
	}
	
	public void OnControlA()
	{
		GameData.Instance.controlScheme = 0;
		OnConfigureControls();
		
		SoundManager.PlaySFX(SoundManager.Load("ui-click"));
	}
	
	public void OnControlB()
	{
		GameData.Instance.controlScheme = 1;
		OnConfigureControls();
		
		SoundManager.PlaySFX(SoundManager.Load("ui-click"));
	}
	
	#endregion
	
	/// <summary>
	/// ShowControls and HideControls only touch the panel for the current scheme. Switching schemes
	/// while the controls are visible relies on OnConfigureControls to turn the other panel off.
	/// </summary>
	private void ShowControls()
	{
		switch(GameData.Instance.controlScheme) {
			case 0:
				NGUITools.SetActive(tapControls, true);
				NGUITools.SetActive(headsUpDisplay, true);
				break;
			case 1:
				NGUITools.SetActive(tapControlsAlternative, true);
				NGUITools.SetActive(headsUpDisplay, true);
				break;
			default:
				break;
		}
	}
	
	private void HideControls()
	{
		switch(GameData.Instance.controlScheme) {
			case 0:
				NGUITools.SetActive(tapControls, false);
				NGUITools.SetActive(headsUpDisplay, false);
				break;
			case 1:
				NGUITools.SetActive(tapControlsAlternative, false);
				NGUITools.SetActive(headsUpDisplay, false);
				break;
			default:
				break;
		}
	}
	
	/// <summary>
	/// Pausing works only during play. Controls are hidden before the snapshot, so they are not in
	/// the frozen image; the FSM gets "Button Pause" in the same frame, before the capture
	/// finishes.
	/// </summary>
	public void OnPause()
	{
		if(GameManager.currentState == GameManager.GameStates.gamePlaying) {
			SoundManager.PlaySFX(SoundManager.Load("ui-back"));
			HideControls();

			StartCoroutine(PauseUI());
			
			GameManager.gameManagerFSM.Fsm.Event("Button Pause");
		}
	}
	
	private IEnumerator PauseUI()
	{
		yield return StartCoroutine(TakeSnapshot());
		
		NGUITools.SetActive(pauseMenu, true);
		ShowFrameBorder(true);
	}
	
	void OnMultiplierUp()
	{
		// Updates the multiplier at once instead of waiting for the next 0.2 s UpdateGUI refresh.
		multiplierLabel.text = GameManager.multiplier.ToString() + "x";
		gearUpLabel.gameObject.SetActive(true);
		
		UITweener[] tweens = gearUpLabel.gameObject.GetComponentsInChildren<UITweener>();
		foreach(UITweener tween in tweens) {
			tween.enabled = true;
			tween.ResetToBeginning();
			tween.PlayForward();
		}
	}
	
	/// <summary>
	/// Spends one use of the held power-up. Nitro, magnet and slow restart the HUD timer with their
	/// Duration from powerUpValues, and slow also restarts BulletTime. Both are started by name, so
	/// a new activation replaces a running one. Other power-up types start no timer. The button is
	/// hidden when the count reaches 0, and onPowerUpActivated is raised in every case.
	/// </summary>
	public void OnPowerUp()
	{
		if(GameManager.currentState == GameManager.GameStates.gamePlaying) {
			switch(GameManager.currentPowerUp) {
			case GameManager.PowerUpType.nitro:
				StopCoroutine("UpdatePowerUpTimer");
				StartCoroutine("UpdatePowerUpTimer", GameData.Instance.powerUpValues[ 1].Duration);

				break;
				case GameManager.PowerUpType.magnet:
					StopCoroutine("UpdatePowerUpTimer");
					StartCoroutine("UpdatePowerUpTimer", GameData.Instance.powerUpValues[ 3].Duration);
				break;
			case GameManager.PowerUpType.slow:
				StopCoroutine("UpdatePowerUpTimer");
				StartCoroutine("UpdatePowerUpTimer", GameData.Instance.powerUpValues[ 2].Duration);
				
				StopCoroutine("BulletTime");
				StartCoroutine("BulletTime", GameData.Instance.powerUpValues[ 2].Duration);

				break;
			default:
				break;
			}
			
			GameManager.currentPowerUpAmount--;
			
			if(GameManager.currentPowerUpAmount > 0) {
				powerUpAmountLabel.text = GameManager.currentPowerUpAmount.ToString();
			} else {
				powerUpAmountLabel.text = string.Empty;
				if(GameData.Instance.controlScheme == 0) {
					NGUITools.SetActive(buttonPowerUp, false);
					NGUITools.SetActive(buttonPowerUpImage, false);
				} else {
					NGUITools.SetActive(buttonPowerUpAlternative, false);
					NGUITools.SetActive(buttonPowerUpAlternativeImage, false);
				}
			}
			
			onPowerUpActivated();
		}
	}
	
	/// <summary>
	/// Drains the HUD slider over duration seconds of scaled game time, updating every 0.5 s. For
	/// example, with a duration of 10 the slider reads 0.5 after 5 s.
	/// </summary>
	private IEnumerator UpdatePowerUpTimer(float duration)
	{
		powerUpTimer.sliderValue = 1.0f;
		
		float elapsed = 0.0f;
		float startTime = Time.time;
		
		powerUpTimer.gameObject.SetActive(true);
		while(elapsed < duration) {
			elapsed = (Time.time - startTime);
			powerUpTimer.sliderValue = 1.0f - (elapsed / duration);
			yield return new WaitForSeconds(0.5f);
		}
		
		powerUpTimer.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Flashes the camera fade when slow motion starts and again 0.5 s before it ends.
	/// </summary>
	private IEnumerator BulletTime(float duration)
	{
		iTween.CameraFadeFrom(iTween.Hash(
			"amount", 0.25
		));
		
		yield return new WaitForSeconds(duration - 0.5f);
		
		iTween.CameraFadeFrom(iTween.Hash(
			"amount", 0.25
		));
	}
	
	private void SetPowerUpSprite(GameManager.PowerUpType powerUp)
	{
		// The sprite name is the enum member's name, so the atlas needs a sprite named after each
		// PowerUpType shown.
		buttonPowerUpSprite.spriteName = powerUp.ToString();
		
		if(GameData.Instance.controlScheme == 0) {
			NGUITools.SetActive(buttonPowerUp, true);
			NGUITools.SetActive(buttonPowerUpImage, true);
			
			UITweener tween = buttonPowerUpImage.GetComponent<UITweener>();
			tween.enabled = true;
			tween.ResetToBeginning();
			tween.PlayForward();
		} else {
			NGUITools.SetActive(buttonPowerUpAlternative, true);
			NGUITools.SetActive(buttonPowerUpAlternativeImage, true);
			
			UITweener tween = buttonPowerUpAlternativeImage.GetComponent<UITweener>();
			tween.enabled = true;
			tween.ResetToBeginning();
			tween.PlayForward();
		}
	}
	
	public void TogglePowerUpDisplay (bool display) {
		if(GameData.Instance.controlScheme == 0) {
			NGUITools.SetActive(buttonPowerUpImage, display);
		} else {
			NGUITools.SetActive(buttonPowerUpAlternativeImage, display);
		}
	}
	
	/// <summary>
	/// Draws a held power-up on the current scheme's button. none hides the button and clears the
	/// count. headstart shows its sprite with no count. Any other type shows its Amount from
	/// powerUpValues at the enum value minus one, plays the info-label tweens, and, for bomb,
	/// nitro, slow and magnet, shows that power-up's name and sprite.
	/// </summary>
	void OnPowerUpPickedUp(GameManager.PowerUpType powerUp)
	{
		if((powerUp != GameManager.PowerUpType.none) && (powerUp != GameManager.PowerUpType.headstart)) {
			powerUpAmountLabel.text = GameData.Instance.powerUpValues[(int)powerUp - 1].Amount.ToString();
			
			powerUpInfoLabel.gameObject.SetActive(true);
			
			UITweener[] tweens = powerUpInfoLabel.gameObject.GetComponentsInChildren<UITweener>();
			foreach(UITweener tween in tweens) {
				tween.enabled = true;
				tween.ResetToBeginning();
				tween.PlayForward();
			}

			switch(powerUp) {
			case GameManager.PowerUpType.bomb:
				powerUpInfoLabel.text = GameData.Instance.powerUpValues[0].name;
				SetPowerUpSprite(powerUp);
				break;
			case GameManager.PowerUpType.nitro:
				powerUpInfoLabel.text = GameData.Instance.powerUpValues[1].name;
				SetPowerUpSprite(powerUp);
				break;
			case GameManager.PowerUpType.slow:
				powerUpInfoLabel.text = GameData.Instance.powerUpValues[2].name;
				SetPowerUpSprite(powerUp);
				break;
			case GameManager.PowerUpType.magnet:
				powerUpInfoLabel.text = GameData.Instance.powerUpValues[3].name;
				SetPowerUpSprite(powerUp);
				break;
			default:
				break;
			}
		} else if (powerUp == GameManager.PowerUpType.headstart) {
			powerUpAmountLabel.text = string.Empty;
			SetPowerUpSprite(powerUp);
		} else {
			powerUpAmountLabel.text = string.Empty;
			if(GameData.Instance.controlScheme == 0) {
				NGUITools.SetActive(buttonPowerUp, false);
				NGUITools.SetActive(buttonPowerUpImage, false);
			} else {
				NGUITools.SetActive(buttonPowerUpAlternative, false);
				NGUITools.SetActive(buttonPowerUpAlternativeImage, false);
			}
		}
	}
	
	public void OnTurnLeft()
	{
		// Forwards the steering tap to the player's car.
		player.TurnLeft();
	}
	
	public void OnTurnRight()
	{
		player.TurnRight();
	}
}
