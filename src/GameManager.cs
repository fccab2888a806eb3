/*
 * Runs the game loop as a singleton that survives scene loads. A PlayMaker state machine on the
 * same object receives events from it, and there is one OnEnter method per state: each sets
 * currentState, and most move the camera, switch music and fire one of the static events other
 * scripts listen to. Update advances the run from currentState: it adds up time, distance and
 * miles, rebuilds speed from the gear multiplier plus any boost, and raises the multiplier at odd
 * mile marks. Power-ups come in through PowerUpPickedUp and fire on the GUI's activation event, as
 * coroutines that tween field of view, boost speed or fade the time scale. Scores, stats and
 * leaderboard reports are committed when the score screen is entered.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GooglePlayGames;
using HutongGames.PlayMaker;
using GoogleMobileAds;
using GoogleMobileAds.Api;

public class GameManager : MonoBehaviour
{	
	/// <summary>
	/// Set by the first instance to wake, so the static fields and events have a single owner; a
	/// later copy destroys its own component.
	/// </summary>
	public static GameManager Instance;
 	
    // GameObject
    public CarManager carManager;
    public GameObject player;  
    /// <summary>
    /// Cached CarController of player, assigned in Start. The intro, reset, pause and the nitro,
    /// magnet and headstart code all use it, so player must be set before those run.
    /// </summary>
    private CarController playerController;
    public ParticleSystem playerSmoke;
	public GameObject wheelDebris;
	public GameObject bombExplosion;
	public AudioClip menuSong;
	public AudioClip gameSong;

    // Game state
    public static GameStates currentState = GameStates.initialising;
	/// <summary>
	/// The power-up held for activation. PowerUpPickedUp sets it, and OnPowerUpActivated clears it
	/// when currentPowerUpAmount is zero.
	/// </summary>
	public static PowerUpType currentPowerUp = PowerUpType.none;
    public static PlayMakerFSM gameManagerFSM;
	private LevelManager levelManagerReference;
	
	public static float time;
	/// <summary>
	/// Run distance in world units, built from speed per scaled second; each frame it is turned
	/// into miles at 0.6214 miles per 1000 units.
	/// </summary>
	public static float distance;
	public static float miles;
	public static int coins;
	public static int totalScore;
	/// <summary>
	/// Forward speed in units per second. It is startSpeed plus 5 per gear above the first, capped
	/// at maxSpeed, then nitroSpeed is added.
	/// </summary>
	public static float speed;	
	public static float lastSpeed;
	public bool reviveUsed;
	public static bool newHighscore = false;
	public static int multiplier = 1;
	public static int powerUpDistanceStart = 6;
	/// <summary>
	/// Static initializers run in text order, so this starts at 6 from the field above. Each
	/// gear-up sets it to 6 plus the old multiplier, e.g. 7 after the first.
	/// </summary>
	public static int powerUpDistance = powerUpDistanceStart;
	public static Vector3 playerPosition;
	public static float coinPickupTimer;
	public static int coinSeries;
	/// <summary>
	/// OnReset sets this to -1, and each entry to play that is not a resume adds one, so the first
	/// run of a reset reports 0 continues.
	/// </summary>
	public static int continues = -1;
	
	/// <summary>
	/// Per-app-session totals, sent when the application quits.
	/// </summary>
	private int gamesPlayedSession;
	private int coinsSession;
	
	// Camera
	public Vector3 CameraMenuPosition;
	public Vector3 CameraMenuRotation;
	public Vector3 CameraPlayPosition;
	public Vector3 CameraPlayRotation;
    private Camera mainCamera;
	
	// Power Ups
	private CarController carController;	
	private GameObject go_sfxNitro;
	private AudioSource as_sfxNitro;
	private AudioSource as_sfxMagnet;
	/// <summary>
	/// Extra speed from nitro or headstart. It is added after the maxSpeed clamp, so a boost can
	/// pass the cap, e.g. 70 + 20 = 90.
	/// </summary>
	private float nitroSpeed;
	/// <summary>
	/// The time scale in effect when play paused. Resuming fades back to it, and SetPlayTimeScale
	/// sends fades here while paused.
	/// </summary>
	private float pausedTimeScale = 1f;
	
	// Car
	private float carEngineVolume = 1;
	/// <summary>
	/// At 5 per gear from 30, the 70 cap is reached at multiplier 9: 30 + 8 × 5.
	/// </summary>
	private float startSpeed = 30;
	private float maxSpeed = 70;
	private float gearUpSpeed = 5;
	/// <summary>
	/// Update decays these pitch offsets toward 0. A gear-up sets engineGearModifier to 0.5, which
	/// drops the engine pitch for a moment before it recovers.
	/// </summary>
	public float enginePitchModifier;
	private float engineGearModifier;
	private float carEnginePitch = 1;
	
	// Music
	private float musicVolume = 0.8f;
	/// <summary>
	/// Music level used while paused and on the score screen; musicVolume is restored on the menu
	/// and intro.
	/// </summary>
	private float musicVolumeDamped = 0.5f;
	
	// Menu
    private GameObject menuScenery;
	private GameObject title;
	
	// Leaderboards
	private string highScoreLeaderboardID;
	private bool openedLeaderboardPanel = false;
	

	// Banner ads
	private BannerView bannerView;
	
    public delegate void GameStateEvent();
	public delegate void PowerUpEvent(PowerUpType powerUp);
    public delegate void ResetHandler();	
	public static event GameStateEvent onEnterMainMenu;
	public static event GameStateEvent onEnterPlay;
	public static event GameStateEvent onScoreScreen;
    public static event GameStateEvent onGameOver;
    public static event GameStateEvent onMultiplierUp;
    public static event GameStateEvent onResume;
    public static event GameStateEvent onPause;
    public static event ResetHandler onReset;
	/// <summary>
	/// Power-up events carry the type being fired. onPowerUpPickedUp also fires with none when
	/// HeadstartTimer finishes.
	/// </summary>
	public static event PowerUpEvent onBomb;
	public static event PowerUpEvent onNitro;
	public static event PowerUpEvent onSlow;
	public static event PowerUpEvent onMagnet;
	public static event PowerUpEvent onPowerUpPickedUp;
	
    /// <summary>
    /// States held in currentState. Update acts only in mainMenu, introPlaying and gamePlaying, and
    /// the application pause and focus handlers leave leaderBoard.
    /// </summary>
    public enum GameStates
    {
        mainMenu,
        introPlaying,
        gamePlaying,
        pauseMenu,
        scoreScreen,
        gameOver,
        initialising,
        shopMenu,
        leaderBoard
    }
    
    public enum PowerUpType
    {
        none,
        bomb,
        nitro,
        slow,
        magnet,
        headstart
    }
	    
    void Awake()
    {
		SoundManager.SetIgnoreLevelLoad(true);
		
        if (Instance != null) 
		{
            Destroy(this);
        } 
		else 
		{
            Instance = this;
        }
        DontDestroyOnLoad(this); 		
    }
	
    /// <summary>
    /// Caches scene references and applies the saved music and sound flags. It then activates Play
    /// Games, starts a silent sign-in if auto-login is stored and no user is signed in, and tells
    /// the state machine that setup has finished.
    /// </summary>
    void Start()
    {	
		// This FSM receives the Setup Finished and Intro Finished events sent from this class.
		gameManagerFSM = GetComponent<PlayMakerFSM>();		
		// GameObject.Find returns null when no active object has this name, and the chained
		// GetComponent would then throw, so the scene must contain _LevelManager.
		levelManagerReference = GameObject.Find("_LevelManager").GetComponent<LevelManager>();
		menuScenery = GameObject.Find("MenuScenery");
		title = GameObject.Find("Title");
        mainCamera = Camera.main;		
			
		if (GameData.Instance.playMusic)
		{
			SoundManager.MuteMusic(false);
		}
		else
		{
			SoundManager.MuteMusic(true);
		}
		
		if (GameData.Instance.playSounds)
		{
			SoundManager.MuteSFX(false);
		}
		else
		{
			SoundManager.MuteSFX(true);
		}
	
		SoundManager.SetVolumeMusic(musicVolume);
			
		highScoreLeaderboardID = "YOUR_LEADERBOARD_ID";
 
        PlayGamesPlatform.DebugLogEnabled = true;
        // Activate makes Play Games the platform behind Social, which the sign-in, the score
        // reports and the cast in OnGameCenterLogout rely on.
        PlayGamesPlatform.Activate();
		PlayGamesPlatform.Instance.SetDefaultLeaderboardForUI(highScoreLeaderboardID);

		// Check if user has ended session manually last time, if not login.
		if (GameData.Instance.autoLogin && !IsUserAuthenticated())
		{
			Social.localUser.Authenticate(ProcessAuthenticationSilent);
		}				

		// Game Manager Setup finsihed
		gameManagerFSM.Fsm.Event("Setup Finished");		
		
		if (player != null)
		{
			if (!player.activeSelf)
			{
				player.SetActive(true);
			}
			// Puts the car at the origin facing forward, the same start pose that OnReset
			// restores.
			player.transform.position = Vector3.zero;
			player.transform.rotation = Quaternion.identity;		
		
			playerController = player.GetComponent<CarController>();
		}

		// An empty object that hosts the nitro loop sound, so pause, unpause and stop can reach
		// nitro audio apart from the engine sound on player.
		go_sfxNitro = new GameObject("sfxNitro");

		lastSpeed = startSpeed;
    }

	
	/// <summary>
	/// OnPowerUpActivated runs on the GUI's onPowerUpActivated event for as long as this component
	/// is enabled.
	/// </summary>
	void OnEnable()
	{
		GUIManager.onPowerUpActivated += OnPowerUpActivated;
	}
	
	void OnDisable()
	{
		GUIManager.onPowerUpActivated -= OnPowerUpActivated;
	}
		
    void Update() 
    {
        switch (currentState)
        {
            // Cycle
                      
            case GameStates.mainMenu:
                // On Android the back button arrives as Escape; in the menu it asks the GUI to
                // quit.
                if (Input.GetKeyDown(KeyCode.Escape))
				{
					GUIManager.Instance.OnQuitGame();
				}
                break;
                
            case GameStates.introPlaying:
                // The menu scenery slides backward at the current speed, so the parked car seems
                // to pull away. IntroCutscene ramps that speed from 0 to 20.
                menuScenery.transform.Translate(Vector3.forward * -speed * Time.deltaTime);
			   
                break;
                
            case GameStates.gamePlaying:			
                // All run counters use scaled time, so slow motion also slows distance gain, and a
                // time scale of 0 while paused stops it.
                time += Time.deltaTime;		
                distance += Time.deltaTime * speed;
				coinPickupTimer += Time.deltaTime;
				playerPosition = player.transform.position;
		  
                // Camera
				float camPosX = player.transform.position.x * 0.75f;
                Camera.main.transform.position = new Vector3(camPosX, 8, -9);
				
				// 1000 units make 0.6214 miles, so at the starting 30 units per second the first
				// mile takes about 54 seconds.
				miles = distance * 0.6214f / 1000;
				
				// Rebuilt each frame rather than added up: multiplier 3 gives 30 + 2 × 5 = 40,
				// which is clamped to 0–70 before nitroSpeed is added.
				speed = startSpeed + ((multiplier - 1) * gearUpSpeed);
				speed = Mathf.Clamp(speed, 0, maxSpeed);
				speed += nitroSpeed;
				
				// Car noise
				float changeRate = Time.deltaTime / 4;
				engineGearModifier -= changeRate;
				engineGearModifier = Mathf.Clamp01(engineGearModifier);
				enginePitchModifier -= changeRate;
				enginePitchModifier = Mathf.Clamp01(enginePitchModifier);
				// Pan follows lateral position as x / 12, so x = 6 pans halfway right. Pitch is
				// multiplied by the time scale, so slow motion lowers the engine note.
				player.audio.pan = player.transform.position.x / 12;
				carEnginePitch = (1 - enginePitchModifier - engineGearModifier) * Time.timeScale;
				player.audio.pitch = carEnginePitch;
				
                // Check for Gear Up
                if (miles >= multiplier + multiplier - 1)
                {
					// A gear-up happens when miles reach 2 × multiplier − 1: 1 mile moves to gear
					// 2, 3 miles to gear 3, 5 miles to gear 4. The check runs once per frame, so
					// at most one gear is gained per frame.
					powerUpDistance = powerUpDistanceStart + multiplier;
                    multiplier += 1;
					SoundManager.PlaySFX(SoundManager.Load("ui-levelUp"));
					engineGearModifier = 0.5f;
                    onMultiplierUp.Invoke();
                }
		   
                break;
                
            case GameStates.gameOver:
                break;
                
            case GameStates.pauseMenu:
                break;
                
            case GameStates.scoreScreen:
                break;
        }
    }
   
    /// <summary>
    /// Shapes the engine pitch over three seconds, updating every 0.1 scaled seconds. The modifier
    /// falls by half a unit per second, while the base pitch is 1 plus miles over 0.5 ×
    /// multiplier², e.g. 0.25 miles at gear 1 gives 1.5.
    /// </summary>
    IEnumerator CarEnginePitch()
    {
        var endTime = Time.time + 3;
        while (endTime > Time.time)
        {
			var changeRate = Time.deltaTime / 2;
			enginePitchModifier -= changeRate;
			enginePitchModifier = Mathf.Clamp01(enginePitchModifier);
			player.audio.pan = player.transform.position.x / 12;
			carEnginePitch = (1 + ((miles) / (0.5f * multiplier * multiplier)) - enginePitchModifier) * Time.timeScale;
			player.audio.pitch = carEnginePitch;
            yield return new WaitForSeconds(0.1f);
        }
    }
   
	/// <summary>
	/// Each frame it adds the change in two sine waves since the last frame, so the camera's total
	/// offset follows 0.5 × sin in pitch with a 10 s period and 2 × sin in yaw with about a 13.3 s
	/// period. It ends on its own once the state leaves mainMenu.
	/// </summary>
	IEnumerator IdleCamera()
	{
		while (currentState == GameStates.mainMenu)
		{
			float amplitude = 0.5f;
			float frequency = 0.1f;
			float frequency2 = 0.075f;
			float amplitude2 = 2;
			Camera.main.transform.eulerAngles += amplitude * ((Mathf.Sin(2 * Mathf.PI * frequency * Time.time) - Mathf.Sin(2 * Mathf.PI * frequency * (Time.time - Time.deltaTime)))) * Vector3.right;
			Camera.main.transform.eulerAngles += amplitude2 * ((Mathf.Sin(2 * Mathf.PI * frequency2 * Time.time) - Mathf.Sin(2 * Mathf.PI * frequency2 * (Time.time - Time.deltaTime)))) * Vector3.up;
			yield return null;
		}
	}
	
	// CameraShake
	// float duration - duration time in seconds
	// float magnitude - the scale of the shake
	public void CameraShake(float duration, float magnitude, bool staticCamera)
	{
		// Each call starts its own coroutine, so several shakes can overlap.
		StartCoroutine(CameraShakeCoroutine(duration, magnitude, staticCamera));
	}
	
	/// <summary>
	/// Offsets stay at full strength until 75% of the duration, then the damper falls linearly to
	/// 0; at 87.5% it is 1 − (3.5 − 3) = 0.5. While paused the loop keeps waiting without advancing
	/// elapsed.
	/// </summary>
	IEnumerator CameraShakeCoroutine(float duration, float magnitude, bool staticCamera)
	{
		float elapsed = 0.0f;

		Vector3 originalCamPos = mainCamera.transform.position;

		while (elapsed < duration)
		{
			if (currentState != GameStates.pauseMenu)
			{
				elapsed += Time.deltaTime;          
		
				float percentComplete = elapsed / duration;         
				float damper = 1.0f - Mathf.Clamp(4.0f * percentComplete - 3.0f, 0.0f, 1.0f);
		
				// map value to [-1, 1]
				float x = Random.value * 2.0f - 1.0f;
				float y = Random.value * 2.0f - 1.0f;
				x *= magnitude * damper;
				y *= magnitude * damper;
		
				// Static camera in car
				if (staticCamera)
				{
					// A static shake sets the camera to the start position plus jitter, and the
					// final frame's damper of 0 puts it back exactly there. Otherwise the offset
					// is added to the current position, which suits a camera that Update moves
					// each frame during play.
					mainCamera.transform.position = new Vector3(originalCamPos.x + x, originalCamPos.y + y, originalCamPos.z);
				}
				else
				{
					mainCamera.transform.position += new Vector3(x, y, 0);
				}
			}
			yield return null;
		}
	}
	
	
	
	
    //------------------------------
    // States
    //------------------------------

	void OnEnterMainMenu()
	{
		// Scenery, title, menu music and the menu camera pose are set up only when coming from
		// another state. Re-entering mainMenu just restarts the idle sway and resets the enemy.
		if (currentState != GameStates.mainMenu)
		{
			if (menuScenery != null)
			{
				menuScenery.SetActive(true);
				menuScenery.transform.position = Vector3.zero;
			}

			if (title != null)
			{
				title.SetActive(true);
			}

			mainCamera.camera.enabled = true;
			SoundManager.Play(menuSong, true);
			SoundManager.SetVolumeMusic(musicVolume);			
			Camera.main.transform.position = CameraMenuPosition;
			Camera.main.transform.eulerAngles = CameraMenuRotation;
			Camera.main.fieldOfView = 50;
		}
		currentState = GameStates.mainMenu;	
		
		// Stopping by name before starting keeps a single sway running. StopCoroutine with a
		// string only stops coroutines that were started by name.
		StopCoroutine("IdleCamera");	
		StartCoroutine("IdleCamera");

		// Reset enemy
		EnemyController.instance.Reset();
		
		onEnterMainMenu.Invoke();
	}
	
	void OnEnterShop()
	{
		// The shop turns off the main camera. OnEnterMainMenu, a resume in OnEnterPlay, OnReset
		// and EnableMainCamera turn it back on.
		StopCoroutine("IdleCamera");	
		mainCamera.camera.enabled = false;
		currentState = GameStates.shopMenu;
	}
	
	void OnEnterIntro()
	{
		// From the menu, the game song starts and the camera is already in the menu pose. From any
		// other state, the menu pose is applied again and the music is left as it is.
		if (currentState != GameStates.mainMenu)
		{
			Camera.main.transform.position = CameraMenuPosition;
			Camera.main.transform.eulerAngles = CameraMenuRotation;
		}
		else
		{
			SoundManager.Play(gameSong, true);
		}

		SoundManager.SetVolumeMusic(musicVolume);
		
		currentState = GameStates.introPlaying;

		if (menuScenery != null)
		{
			menuScenery.SetActive(true);
			menuScenery.transform.position = Vector3.zero;
		}
		title.SetActive(false);

		// Sets normal time, since the previous state may have left it slowed or at 0.
		Time.timeScale = 1f;
		if (playerSmoke != null)
		{
			playerSmoke.Play();
		}
			
		StartCoroutine(IntroCutscene());	
	}
	
	void ContinueSongImmediately()
	{
		SoundManager.PlayImmediately(gameSong, true);
	}
	
	/// <summary>
	/// A five-second scripted start. The enemy moves from z −80 to 0 throughout. From 2 s, speed
	/// ramps from 0 to 20 (10 at 3.5 s) and drives the scenery in Update; from 3 s the car eases to
	/// z 7.5; from 4 s a camera shake grows to 0.1. The camera then snaps to the play pose and the
	/// car is reset.
	/// </summary>
	IEnumerator IntroCutscene()
	{
		// Reset enemy
		EnemyController.instance.Reset();
		
		float duration = 5;
		playerController.PlayAnimation("start-long");
		SoundManager.PlaySFX(SoundManager.Load("CarEngineStart"));
		// The debris is parented to the car so it travels with it.
		GameObject debris = Instantiate(wheelDebris, new Vector3(1.0f, 0.5f, -4f), Quaternion.Euler(325, 180, 180)) as GameObject;
		debris.transform.parent = playerController.transform;
		float elapsed = 0.0f;
		Vector3 originalCamPos = Camera.main.transform.position;
		
		while (elapsed < duration)
		{
			// Move enemy
			EnemyController.instance.transform.position = new Vector3(0, 0, Mathf.Lerp(-80, 0, elapsed / duration));
			
			if (elapsed >= 2)
			{
				speed = (elapsed - 2) / (duration - 2) * 20;
			}
			
			if (elapsed >= 3)
			{
				player.transform.position = new Vector3(0, 0, Mathf.SmoothStep(0, 7.5f, (elapsed - 3) / (duration - 3)));
			}

			if (elapsed >= 4)
			{		
				float percentComplete = (elapsed - 4) / (duration - 4);         	
				// map value to [-1, 1]
				float x = Random.value * 2.0f - 1.0f;
				float y = Random.value * 2.0f - 1.0f;
				x *= 0.1f * percentComplete;
				y *= 0.1f * percentComplete;
		
				// Static camera in car
				Camera.main.transform.position = new Vector3(originalCamPos.x + x, originalCamPos.y + y, originalCamPos.z);
			}

			// elapsed advances after the checks, so the last pass runs just under 5 s and the
			// interpolations stop a little short of their end values.
			elapsed += Time.deltaTime;			
			yield return null;
		}
		
		Camera.main.transform.position = CameraPlayPosition;
		Camera.main.transform.eulerAngles = CameraPlayRotation;
		Camera.main.fieldOfView = 60;

		playerController.OnReset();
		
		// Handoff to PlayMaker FSM
		gameManagerFSM.Fsm.Event("Intro Finished");
	}
	
	/// <summary>
	/// Raises the volume in ten steps of duration / 10 scaled seconds, then sets the target
	/// exactly: duration 1 and target 1 give 0, 0.1, … 0.9, then 1. It uses scaled time, so it
	/// stalls at a time scale of 0, and it skips a null source.
	/// </summary>
	IEnumerator FadeInSFX(AudioSource sfx, float duration, float toVolume)
	{
		int i = 0;
		while (i < 10)
		{
			if (sfx != null)
			{
				sfx.volume = i * (toVolume / 10);
			}
			yield return new WaitForSeconds(duration / 10);
			i++;
		}	
		
		if (sfx != null)
		{
			sfx.volume = toVolume;
		}
	}
	
	/// <summary>
	/// Mirror of FadeInSFX: it steps from the full level down to a tenth of it, then sets 0.
	/// </summary>
	IEnumerator FadeOutSFX(AudioSource sfx, float duration, float fromVolume)
	{
		int i = 10;
		while (i > 0)
		{
			if (sfx != null)
			{
				sfx.volume = i * (fromVolume / 10);
			}
			yield return new WaitForSeconds(duration / 10);
			i--;
		}
		
		if (sfx != null)
		{
			sfx.volume = 0;
		}
	}

	void OnEnterPlay()
	{
		// The engine loop restarts and fades in on every entry, resumes included, because
		// OnEnterPause stopped the player's audio.
		SoundManager.PlaySFXLoop(player, SoundManager.Load("car-engineLoopV8"), true, carEngineVolume);
		StartCoroutine(FadeInSFX(player.audio, 1, carEngineVolume));
		
		if (menuScenery != null)
		{
			menuScenery.SetActive(false);
		}
		// Resuming from pause ramps timeScale from 0.25 back to the scale play had, over half a real
		// second, and unpauses the looping effects without firing onEnterPlay.
		if (currentState == GameStates.pauseMenu)
		{
			// pausedTimeScale is passed by value, so the target is fixed here. TimeFade's first
			// step runs before currentState changes below, so that step writes into
			// pausedTimeScale, not the live scale.
			StartCoroutine(TimeFade(0.25f, pausedTimeScale, 0.5f));
			currentState = GameStates.gamePlaying;
			SoundManager.UnPauseSFXObject(go_sfxNitro);
			SoundManager.UnPauseSFXObject(playerController.go_Magnet);
            mainCamera.camera.enabled = true;
            onResume.Invoke();			
		}
		else
		{
			// Coming from game over is a continue: obstacles are cleared and no headstart is
			// offered. A fresh run offers a headstart while any are owned, and HeadstartTimer
			// withdraws the display about 5.6 seconds later unless it is used.
			if (currentState == GameStates.gameOver)
			{
				// Reset all obstaces
				levelManagerReference.ClearObstacles();
			}
			else if (GameData.Instance.headstart > 0)
			{
				// Headstart
				currentPowerUp = PowerUpType.headstart;
				StartCoroutine("HeadstartTimer", 3);
			}
			
			Time.timeScale = 1f;
			continues++;
			currentState = GameStates.gamePlaying;
						
			// Reset enemy
			EnemyController.instance.Reset();
			EnemyController.instance.StartChasing();
			
			onEnterPlay.Invoke();
		}		
	}
	
	void OnEnterPause()
	{	
		// Running coroutines are not stopped here. At a time scale of 0, scaled waits and
		// deltaTime loops stand still, while TimeFade keeps going in real time through
		// SetPlayTimeScale.
		currentState = GameStates.pauseMenu;
		player.audio.Stop();
		SoundManager.PauseSFXObject(go_sfxNitro);
		SoundManager.PauseSFXObject(playerController.go_Magnet);
		SoundManager.SetVolumeMusic(musicVolumeDamped);	
		
		// Pause the scene, keeping the scale play had for the resume
		pausedTimeScale = Time.timeScale;
		Time.timeScale = 0f;
		
		onPause.Invoke();
	}
	
	void StopAllEffects()
	{
	}
	
	/// <summary>
	/// ActivateNitro is stopped as well, since it would otherwise keep writing nitroSpeed after it
	/// is zeroed below. The laugh plays 1.5 scaled seconds later.
	/// </summary>
	void OnEnterGameOver()
	{
		currentState = GameStates.gameOver;
		
		playerController.DeactivateMagnet();
		playerController.DeactivateNitro();
		StopCoroutine("ActivateNitro");
		
		playerSmoke.Stop();
		StartCoroutine(FadeOutSFX(player.audio, 1, carEngineVolume));
		
		speed = 0;
		nitroSpeed = 0;
		Camera.main.fieldOfView = 60;
		
		StartCoroutine(PlaySoundDelayed(1.5f));
		
		onGameOver.Invoke();
	}
	
	public void EnableMainCamera(bool enable)
	{
		mainCamera.camera.enabled = enable;
	}
	
	IEnumerator PlaySoundDelayed(float delay)
	{
		yield return new WaitForSeconds(delay);
		SoundManager.PlaySFX(SoundManager.Load("laugh-01"));
	}
	
	/// <summary>
	/// Commits the run. Coins, distance and games played go into the saved data, the score is
	/// computed, the stat events are queued and flushed, and a higher score replaces the stored
	/// highscore. The score is reported if a user is signed in, then everything is saved.
	/// </summary>
	void OnEnterScore()
	{
		currentState = GameStates.scoreScreen;
		
		// Add total coins to save file
		GameData.Instance.totalCoins += coins;
	
		// Calculate score
		miles = Mathf.Round(miles * 100) / 100;
		
		// Add to total distance driven
		GameData.Instance.totalDistanceDriven += miles;
		
		// Miles were rounded to two decimals above, so 2.254 becomes 2.25. The score is a thousand
		// per mile plus one per coin: 2.25 miles and 40 coins give 2290.
		totalScore = Mathf.FloorToInt((miles * 1000) + coins);
		
		// Stats
		GameData.Instance.totalGamesPlayed += 1;
		
		// Store for app session stats
		gamesPlayedSession += 1;
		coinsSession += coins;
		
		string currentObstacleSet = levelManagerReference.GetCurrentObstacleSet();
		
		// GameAnalytics
		GA.API.Design.NewEvent("Statistics:Score", totalScore);
		GA.API.Design.NewEvent("Statistics:Continues", continues);
		// The continues count is built into the event names, so each count gets its own event.
		GA.API.Design.NewEvent("Statistics:Continues:" + continues, totalScore);
		GA.API.Design.NewEvent("Statistics:Distance", miles);
		GA.API.Design.NewEvent("Statistics:Coins", coins);
		GA.API.Design.NewEvent("Statistics:Obstacle Set:" + currentObstacleSet);
		
		// Only a strictly higher score counts; matching the stored highscore leaves newHighscore
		// false.
		if (totalScore > GameData.Instance.highscore)
		{
			newHighscore = true;
			GameData.Instance.highscore = totalScore;			
			// GameAnalytics
			GA.API.Design.NewEvent("Statistics:Highscore:Score:" + continues, totalScore);
			GA.API.Design.NewEvent("Statistics:Highscore:Coins:" + continues, coins);
		}
		
		
		if (IsUserAuthenticated())
		{
			ReportScore(totalScore, highScoreLeaderboardID);
		}

		// Force GameAnalytics to submit latest events
		GA_Queue.ForceSubmit();
		
		// Save all data
		GameData.Instance.Save();

		SoundManager.SetVolumeMusic(musicVolumeDamped);
		
		onScoreScreen.Invoke();
	}
	
	/// <summary>
	/// After timer seconds it blinks the power-up display six times with shrinking gaps, from off
	/// 0.3 s and on 0.45 s down to 0.05 s and 0.075 s, 2.625 s in all. It then fires
	/// onPowerUpPickedUp with none. Using the headstart stops it by name.
	/// </summary>
	IEnumerator HeadstartTimer(float timer)
	{
		yield return new WaitForSeconds(timer);
		int i = 6;
		while (i > 0)
		{
			GUIManager.Instance.TogglePowerUpDisplay(false);
			yield return new WaitForSeconds(i * 0.05f);
			GUIManager.Instance.TogglePowerUpDisplay(true);
			yield return new WaitForSeconds(i * 0.075f);
			i--;
		}
		
		onPowerUpPickedUp.Invoke(PowerUpType.none);
	}
    

    //------------------------------
    //	General Methods
    //------------------------------
    
    void OnApplicationPause (bool pauseStatus) 
	{		
		// Opening the leaderboard UI pauses the app or takes focus from it. The camera is switched
		// off then, and on return it comes back and the state goes to mainMenu.
		if (pauseStatus){
	
			if(  currentState == GameStates.leaderBoard) // workaround to return to main menu without suspending the app
			{
				Debug.Log ("open leaderboard (pause)");
				mainCamera.enabled = false;
			}
			
		}
		else
		{
			if (currentState == GameStates.leaderBoard)
			{
			   mainCamera.enabled = true;
				Debug.Log ("Return from leaderboard (pause)");
				currentState = GameStates.mainMenu;
			}
		}
    }

	void OnApplicationFocus(bool focus)
	{	
		// Same handling for focus changes. Whichever callback arrives first returns the state to
		// mainMenu, and the other then finds no leaderboard state.
		if (focus){
			if(  currentState == GameStates.leaderBoard) // workaround to return to main menu without suspending the app
			{
				mainCamera.enabled = true;
				Debug.Log ("Return from leaderboard (focus)");
				currentState = GameStates.mainMenu;
			}
		}
		else
		{
			if (currentState == GameStates.leaderBoard )
			{
				Debug.Log ("open leaderboard (focus)");
				mainCamera.enabled = false;
			}  
		}
	}
	
	/// <summary>
	/// Sends the session totals and flushes the queue on quit.
	/// </summary>
	void OnApplicationQuit()
	{
		GA.API.Design.NewEvent("Session:Games Played", gamesPlayedSession);
		GA.API.Design.NewEvent("Session:Coins", coinsSession);
		GA_Queue.ForceSubmit();
	}

    /// <summary>
    /// Check if player is logged into Game Center service
    /// </summary>
    /// <returns>true if Player is logged in</returns>
    public bool IsUserAuthenticated()
    {
        if (Social.localUser.authenticated)
        {
            return true;
        }
        return false;
    }
	
	/// <summary>
    /// Process login with Game Center
    /// </summary>
    /// <param name="success"></param>
    private void ProcessAuthenticationSilent(bool success)
    {
    }
	
	 /// <summary>
    /// Process login with Game Center
    /// </summary>
    /// <param name="success"></param>
    private void ProcessAuthentication(bool success)
    {
		// A successful manual sign-in turns auto-login on and saves it, so Start signs in silently
		// on the next launch.
		if (success)
		{
		    GameData.Instance.autoLogin = true;
			GUIManager.Instance.ShowInfoScreen("Signed in successfully");
			GUIManager.Instance.HideInfoScreen(3);
			GUIManager.Instance.UpdateGameCenterButton();
			GameData.Instance.SavePlayerPrefs();
        }
        else
        {
        	GUIManager.Instance.ShowInfoScreen("Failed to sign in, please try again");
			GUIManager.Instance.HideInfoScreen(3);
        }
    }
	
	void OnGameCenterLogout()
	{
		// Clearing autoLogin stops Start's silent sign-in on later launches. The cast expects Play
		// Games to be the active platform, as Start made it.
		GameData.Instance.autoLogin = false;
		
		((PlayGamesPlatform)Social.Active).SignOut();
		
		GUIManager.Instance.UpdateGameCenterButton();
		
		GUIManager.Instance.OnClose();
	}
	

	void OnGameCenter()
	{
		SoundManager.PlaySFX(SoundManager.Load("ui-click"));
		
        // If no user is signed in, this only starts sign-in and ProcessAuthentication reports the
        // result, so the leaderboard opens on a later press. When signed in, it reports the stored
        // highscore and switches to leaderBoard, which the pause and focus handlers leave.
        if (!IsUserAuthenticated())
        {
            // Login
			GUIManager.Instance.ShowInfoScreen("Signing in...");
			 Social.localUser.Authenticate (ProcessAuthentication);
        }
        else
        {
			// Logged In
			GameData.Instance.autoLogin = true;
			GUIManager.Instance.UpdateGameCenterButton();
			
			currentState = GameStates.leaderBoard;			
			
			ReportScore(GameData.Instance.highscore, highScoreLeaderboardID);
			
			Social.ShowLeaderboardUI();
        }
	}
    /// <summary>
    /// Report score with Game Center
    /// </summary>
    /// <param name="score">score to be reported</param>
    private void ReportScore(int score, string leaderboardID)
    {
        // The callback only logs; a failed report is not retried.
        Social.ReportScore(score, leaderboardID, (bool success) =>
        {
            Debug.Log(success ? "Reported score successfully" : "Failed to report score");
        });
    }
    
    /// <summary>
    /// Returns the run counters to their start values and stops every coroutine on this component:
    /// power-ups, fades, sway, intro and headstart timer. It silences the nitro and magnet loops
    /// and restores time scale 1 before notifying listeners.
    /// </summary>
    void OnReset()
    {
        // Reset game values
		StopAllCoroutines();
        // Coroutines are stopped first, so a running boost or fade cannot write nitroSpeed, field
        // of view or the time scale after these resets.
        time = 0;
        speed = 0;
		nitroSpeed = 0;
        distance = 0;
        currentPowerUp = PowerUpType.none;       
        multiplier = 1;
        coins = 0;
        newHighscore = false;
		continues = -1;
		engineGearModifier = 0;
		powerUpDistance = powerUpDistanceStart;
        mainCamera.camera.enabled = true;
		reviveUsed = false;
		Camera.main.fieldOfView = 60;
        
		// Reset player car
		if (player != null)
		{
			if (!player.activeSelf)
			{
				player.SetActive(true);
			}
			player.transform.position = Vector3.zero;
			player.transform.rotation = Quaternion.identity;
			player.rigidbody.freezeRotation = true;
		}
		
		if (playerSmoke != null)
		{
			playerSmoke.Stop();
		}
		SoundManager.StopSFXObject(go_sfxNitro);
		SoundManager.StopSFXObject(playerController.go_Magnet);
		
		Time.timeScale = 1;
		
		onReset.Invoke();
    }
    
    /// <summary>
    /// Fires the held power-up. Bomb, nitro, slow and magnet keep the slot while
    /// currentPowerUpAmount is nonzero, and headstart always clears it. Timed effects are restarted
    /// by name, so using one again while it runs cancels the old run and starts a fresh full
    /// duration.
    /// </summary>
    void OnPowerUpActivated()
    {
        switch (currentPowerUp)
        {
            case PowerUpType.bomb:
				onBomb.Invoke(currentPowerUp);

                // Explosion!
                AudioSource bombSound = SoundManager.PlayCappedSFX(SoundManager.Load("explosion-middle"), "explosion", 1f, 0.75f + Random.value / 2);
				// The capped play may hand back no source, so pan is set only when one is
				// returned.
				if (bombSound != null)
				{
                    bombSound.pan = player.transform.position.x / 12;
				}
                // The explosion is placed 0.1 above the car. The shake is 1 s at 0.5 and not
                // static, so it jitters around the camera that Update keeps moving.
                GameObject explosion = CFX_SpawnSystem.GetNextObject(bombExplosion, true);
				explosion.transform.position = player.transform.position + new Vector3(0, 0.1f, 0);
				
				CameraShake(1, 0.5f, false);
				
				if (currentPowerUpAmount == 0)
				{
					currentPowerUp = PowerUpType.none;
				}
                break;
			case PowerUpType.nitro:
				SoundManager.PlaySFX(SoundManager.Load("powerUp-nitro-start")).pan = player.transform.position.x / 12;
				if (currentPowerUpAmount == 0)
				{
					currentPowerUp = PowerUpType.none;
				}
				playerController.ActivateNitro();
				// The enemy stops chasing for the boost.
				EnemyController.instance.StopChasing();
                StopCoroutine("ActivateNitro");
				StartCoroutine("ActivateNitro", GameData.Instance.powerUpValues[1].Duration);
				break;
			case PowerUpType.slow:
				if (currentPowerUpAmount == 0)
				{
					currentPowerUp = PowerUpType.none;
				}
				SoundManager.PlaySFX(SoundManager.Load("slowDown"), 1);
				StopCoroutine("ActivateSlowMotion");	
				StartCoroutine("ActivateSlowMotion", GameData.Instance.powerUpValues[2].Duration);
				break;
			case PowerUpType.magnet:
				if (currentPowerUpAmount == 0)
				{
					currentPowerUp = PowerUpType.none;
				}
				playerController.ActivateMagnet();
                StopCoroutine("ActivateMagnet");	
				StartCoroutine("ActivateMagnet", GameData.Instance.powerUpValues[3].Duration);
				break;
			case PowerUpType.headstart:
				SoundManager.PlaySFX(SoundManager.Load("powerUp-nitro-start")).pan = player.transform.position.x / 12;
				currentPowerUp = PowerUpType.none;
				playerController.ActivateHeadstart();
				EnemyController.instance.StopChasing();
                StopCoroutine("HeadstartTimer");
				// HeadstartTimer is stopped so its blinking cannot withdraw the power-up display
				// once the headstart is in use.
				StartCoroutine("ActivateHeadstart");
				break;
        }
    }
	
    /// <summary>
    /// The whole boost fits in duration: a 1 s ramp to fov 70 and nitroSpeed 20, a hold for
    /// duration − 3, then a 2 s ramp back to fov 60 and 0. A duration of 8 gives 1 + 5 + 2. The car
    /// is invincible throughout.
    /// </summary>
    IEnumerator ActivateNitro(float duration)
    {
		CarController.invincible = true;
		as_sfxNitro = SoundManager.PlaySFXLoop(go_sfxNitro, SoundManager.Load("powerUp-nitro-loop"), true, 0f, 1, 0);
		StartCoroutine(FadeInSFX(as_sfxNitro, 1, 1));
		
		// Tween fov
		float elapsed = 0.0f;
		float fieldOfView = Camera.main.fieldOfView;
		// The ramp is skipped when a restart finds fov at 70 or nitroSpeed at 20. A restart during
		// the ramp-down rises again from the current fov.
		if (fieldOfView != 70 && nitroSpeed != 20)
		{
			while (elapsed < 1)
			{
				elapsed += Time.deltaTime;
				// SmoothStep clamps its t to 0–1, so the last frame, with elapsed slightly above
				// 1, lands on 70.
				Camera.main.fieldOfView = Mathf.SmoothStep(fieldOfView, 70, elapsed);
				nitroSpeed = elapsed * 20;
				yield return null;
			}
		}
		else
		{
			yield return new WaitForSeconds(1);
		}
		Camera.main.fieldOfView = 70;
		nitroSpeed = 20;
		// The hold ends 3 seconds before duration so the 1 s ramp-up and 2 s ramp-down fit inside
		// it; a duration under 3 skips the hold.
		float startTime = Time.time + duration - 3;
		while (startTime > Time.time)
		{
			if (as_sfxNitro != null)
			{
				as_sfxNitro.pan = player.transform.position.x / 12;
			}
			yield return new WaitForSeconds(0.1f);
		}
		
		StartCoroutine(FadeOutSFX(as_sfxNitro, 1, 1));
		
        playerController.DeactivateNitro();
          
        // Tween fov
        elapsed = 0.0f;
        while (elapsed < 2)
		{
			elapsed += Time.deltaTime;
			// t runs from 1 to 0, so fov eases from 70 down to 60 while nitroSpeed falls linearly
			// from 20.
			Camera.main.fieldOfView = Mathf.SmoothStep(60, 70, 1 - (elapsed / 2));
			nitroSpeed = (1 - (elapsed / 2)) * 20;
            yield return null;
        }
		
		SoundManager.StopSFXObject(go_sfxNitro);
		
		Camera.main.fieldOfView = 60;
        nitroSpeed = 0;
		CarController.invincible = false;
    }
    
    /// <summary>
    /// The time scale jumps to 0.1 and eases to 0.66 over half a real second, then holds for
    /// duration − 1 scaled seconds before easing back to 1. At 0.66 the hold is longer in real
    /// time: duration 5 means 4 scaled seconds, about 6 real ones.
    /// </summary>
    IEnumerator ActivateSlowMotion(float duration)
    {		
        yield return StartCoroutine(TimeFade(0.1f, 0.66f, 0.5f));
        
        yield return new WaitForSeconds(duration - 1);
		
		// Slow Down SFX
		SoundManager.PlaySFX(SoundManager.Load("slowDown"), 1);
        
        yield return StartCoroutine(TimeFade(0.66f, 1, 0.5f));
    }
	
    /// <summary>
    /// Interpolates the time scale over real seconds from realtimeSinceStartup, so it keeps going
    /// at a time scale of 0; going from 0.25 to 1 over 0.5 s gives 0.625 at 0.25 s. The start value
    /// goes straight to Time.timeScale, and later steps go through SetPlayTimeScale.
    /// </summary>
    IEnumerator TimeFade(float from, float to, float duration) 
	{
        Time.timeScale = from;
        float startTime = Time.realtimeSinceStartup;
        float elapsed = 0;
        
        while (elapsed < duration)
		{
            SetPlayTimeScale(Mathf.Lerp(from, to, elapsed / duration));
            elapsed = Time.realtimeSinceStartup - startTime;
            yield return null;
        }
        SetPlayTimeScale(to);
        yield return null;
    }

	// While paused a fade goes on in the scale the resume returns to, and time stays stopped.
	void SetPlayTimeScale(float scale)
	{
		if (currentState == GameStates.pauseMenu)
			pausedTimeScale = scale;
		else
			Time.timeScale = scale;
	}

    /// <summary>
    /// Plays the magnet loop on the car's magnet object and re-pans it every 0.1 scaled seconds for
    /// duration seconds, then stops it and turns the magnet off.
    /// </summary>
    IEnumerator ActivateMagnet(float duration)
	{
		as_sfxMagnet = SoundManager.PlaySFXLoop(playerController.go_Magnet, SoundManager.Load("powerUp-magnet"), true, 1f, 1, 0);
		float startTime = Time.time + duration;
		while (startTime > Time.time)
		{
			if (as_sfxMagnet != null)
			{
				as_sfxMagnet.pan = player.transform.position.x / 12;
			}
			yield return new WaitForSeconds(0.1f);
		}

		SoundManager.StopSFXObject(playerController.go_Magnet);
		
		// Activate Idle Smoke
		playerController.DeactivateMagnet();
    }
	
    /// <summary>
    /// Spends one stored headstart, then boosts like nitro but with nitroSpeed 80, and ends by
    /// distance rather than time: the hold lasts until 0.9 miles. That is about 1448 units from the
    /// run's start, roughly 13 seconds at 110 units per second. The car stays invincible until the
    /// 2 s ramp-down finishes.
    /// </summary>
    IEnumerator ActivateHeadstart()
    {	
		GameData.Instance.headstart -= 1;
		
		float headStartSpeed = 80;
		CarController.invincible = true;
		as_sfxNitro = SoundManager.PlaySFXLoop(go_sfxNitro, SoundManager.Load("powerUp-nitro-loop"), true, 0f, 1, 0);
		StartCoroutine(FadeInSFX(as_sfxNitro, 1, 1));
		
		// Tween fov
		float elapsed = 0.0f;
		float fieldOfView = Camera.main.fieldOfView;
		
		while (elapsed < 1)
		{
			elapsed += Time.deltaTime;
			Camera.main.fieldOfView = Mathf.SmoothStep(fieldOfView, 70, elapsed);
			nitroSpeed = elapsed * headStartSpeed;
			yield return null;
		}

		Camera.main.fieldOfView = 70;
		nitroSpeed = headStartSpeed;
		while (miles < 0.9f)
		{
			if (as_sfxNitro != null)
			{
				as_sfxNitro.pan = player.transform.position.x / 12;
			}
			yield return new WaitForSeconds(0.1f);
		}
		
		StartCoroutine(FadeOutSFX(as_sfxNitro, 1, 1));
		
        playerController.DeactivateHeadstart();
          
        // Tween fov
        elapsed = 0.0f;
        while (elapsed < 2)
		{
			elapsed += Time.deltaTime;
			Camera.main.fieldOfView = Mathf.SmoothStep(60, 70, 1 - (elapsed / 2));

			nitroSpeed = (1 - (elapsed / 2)) * headStartSpeed;
            yield return null;
        }
		
		SoundManager.StopSFXObject(go_sfxNitro);
		
		Camera.main.fieldOfView = 60;
        nitroSpeed = 0;
		CarController.invincible = false;
    }
    

    //------------------------------
    // External Methods
    //------------------------------
	public static int currentPowerUpAmount;
    /// <summary>
    /// Entry point for pickups. It replaces any held power-up, sets the amount to 1 and notifies
    /// listeners with the new type.
    /// </summary>
    public static void PowerUpPickedUp(PowerUpType pickedUpPowerUp)
    {
        currentPowerUp = pickedUpPowerUp;
		currentPowerUpAmount = 1;
		onPowerUpPickedUp.Invoke(pickedUpPowerUp);
    }
}
