/*
 * Keeps the player's progress and settings in a single persistent GameData object that other code
 * reaches through Instance. Awake finds the CarManager, then loads progress from an ES2 file and
 * settings from PlayerPrefs. The shop calls CanBuyItem to check a purchase and BuyItem to make it;
 * BuyItem spends coins, raises a counter or power-up level, and saves at once. Save and Load use
 * matching short tags appended to saveFile, so a tag added to one must be added to the other. Car
 * and skin unlock flags are read from and written to CarManager's lists.
 */
using UnityEngine;

public class GameData : MonoBehaviour {

    /// <summary>
    /// Set by the first GameData whose Awake runs; later copies are destroyed instead of replacing
    /// it.
    /// </summary>
    public static GameData Instance;

    public int highscore;
    public int totalCoins;
    public float totalDistanceDriven;
    public float totalTimePlayed;
    public int totalGamesPlayed;
    public bool isPremium;
    //Item Counter
    public int headstart;
    public int revive;

    //PowerUp Levels
    public int maxPowerUpLevels = 5;
    /// <summary>
    /// Indexed 0 Bomb, 1 Nitro, 2 Slowdown, 3 Magnet, matching the shop cases and the save tags bL,
    /// nL, sL and mL.
    /// </summary>
    public PowerUp[] powerUpValues = new PowerUp[4];

    //Upgrade cost
    public int[] upgradeCosts;
    /// <summary>
    /// Fixed prices with read-only properties, so other code can show the cost but not change it.
    /// </summary>
    private int headstartCost = 1000;
    public int HeadstartCost
    {
        get { return headstartCost;}
    }
    private int reviveCost = 1500;
    public int ReviveCost 
    {
        get { return reviveCost;}
    }


    //Config stuff
    public bool playMusic;
    public bool playSounds;
    public bool autoLogin;
    public int controlScheme;

    //Cars
    private CarManager carManager;

    

    /// <summary>
    /// Each value is saved under this base path with a short suffix appended after "tag=", so all
    /// values share one file but have separate tags.
    /// </summary>
    private string saveFile = "GameData.txt?encrypt=true&encryptionpassword=YOUR_ENCRYPTION_PASSWORD&tag=";

    void Awake() {
        if(Instance != null)
            Destroy(this);
        else
            Instance = this;
        
        DontDestroyOnLoad(this);

        // Must run before Load, which writes car and skin data into carManager; Find needs a scene
        // object named exactly "CarManager".
        carManager = GameObject.Find("CarManager").GetComponent<CarManager>();

        Load();
        // Settings load separately from progress, so they still load when no save file exists.
        LoadPlayerPrefs();
    }

    /// <summary>
    /// Only checks; nothing changes and nothing is saved. Items need only enough coins; power-ups
    /// also need a level below the cap.
    /// </summary>
    public bool CanBuyItem(ShopItem.Type type) {
        switch(type) {
            case ShopItem.Type.Headstart:
                if(totalCoins >= headstartCost)
                    return true;
                else
                    return false;

            case ShopItem.Type.Revive:
                if(totalCoins >= reviveCost)
                    return true;
                else
                    return false;

            case ShopItem.Type.Magnet:
                // With maxPowerUpLevels 5, a magnet at level 3 can still be bought (3 < 4) and
                // becomes level 4; at level 4 the check fails whatever the coin total.
                if(powerUpValues[3].level < maxPowerUpLevels - 1) {
                    if(totalCoins >= powerUpValues[3].Cost)
                        return true;
                    else
                        return false;
                }
                else
                    return false;

            case ShopItem.Type.Nitro:
                if(powerUpValues[1].level < maxPowerUpLevels - 1) {
                    if(totalCoins >= powerUpValues[1].Cost)
                        return true;
                    else
                        return false;
                }
                else
                    return false;

            case ShopItem.Type.Slowdown:
                if(powerUpValues[2].level < maxPowerUpLevels - 1) {
                    if(totalCoins >= powerUpValues[2].Cost)
                        return true;
                    else
                        return false;
                }
                else
                    return false;

            case ShopItem.Type.Bomb:
                if(powerUpValues[0].level < maxPowerUpLevels - 1) {
                    if(totalCoins >= powerUpValues[0].Cost)
                        return true;
                    else
                        return false;
                }
                else
                    return false;

            // Unknown item types cannot be bought.
            default:
                return false;
        }
    }

    /// <summary>
    /// Repeats the CanBuyItem checks itself, so calling it directly cannot overspend or pass the
    /// level cap. Returns false and changes nothing when a check fails.
    /// </summary>
    public bool BuyItem(ShopItem.Type type) {
        switch(type) {
            case ShopItem.Type.Headstart:
                if(totalCoins >= headstartCost) {
                    headstart++;
                    totalCoins -= headstartCost;
                    // Every successful purchase writes the whole save file, so coins and stock
                    // stay in step on disk.
                    Save();
                    return true;
                }
                else
                    return false;

            case ShopItem.Type.Revive:
                if(totalCoins >= reviveCost) {
                    revive++;
                    totalCoins -= reviveCost;
                    Save();
                    return true;
                }
                else
                    return false;

            case ShopItem.Type.Magnet:
                if(powerUpValues[3].level < maxPowerUpLevels - 1 && totalCoins >= powerUpValues[3].Cost) {
                    // Cost is read before the level rises, so the price charged is the same one
                    // the check compared against.
                    totalCoins -= powerUpValues[3].Cost;
                    powerUpValues[3].level++;
                    Save();
                    return true;
                }
                else
                    return false;

            case ShopItem.Type.Nitro:
                if(powerUpValues[1].level < maxPowerUpLevels - 1 && totalCoins >= powerUpValues[1].Cost) {
                    totalCoins -= powerUpValues[1].Cost;
                    powerUpValues[1].level++;
                    Save();
                    return true;
                }
                else
                    return false;

            case ShopItem.Type.Slowdown:
                if(powerUpValues[2].level < maxPowerUpLevels - 1 && totalCoins >= powerUpValues[2].Cost) {
                    totalCoins -= powerUpValues[2].Cost;
                    powerUpValues[2].level++;
                    Save();
                    return true;
                }
                else
                    return false;

            case ShopItem.Type.Bomb:
                if(powerUpValues[0].level < maxPowerUpLevels - 1 && totalCoins >= powerUpValues[0].Cost) {
                    totalCoins -= powerUpValues[0].Cost;
                    powerUpValues[0].level++;
                    Save();
                    return true;
                }
                else
                    return false;

            default:
                return false;
        }
    }

    /// <summary>
    /// Rewrites every tag from scratch. The file itself is deleted first, so entries for cars or
    /// skins that no longer exist do not stay behind.
    /// </summary>
    public void Save() {
        // Checked by the plain file name, without the query-style parameters used for the tagged
        // writes.
        if(ES2.Exists("GameData.txt")) {
            ES2.Delete("GameData.txt");
        }
        ES2.Save(highscore, saveFile + "hs");
        ES2.Save(totalCoins, saveFile + "tC");
        ES2.Save(totalDistanceDriven, saveFile + "tDD");
        ES2.Save(totalGamesPlayed, saveFile + "tGP");
        ES2.Save(isPremium, saveFile + "iP");

        //Items
        ES2.Save(headstart, saveFile + "he");
        ES2.Save(revive, saveFile + "re");

        //Levels
        ES2.Save(powerUpValues[0].level, saveFile + "bL");  //Bomb lvl
        ES2.Save(powerUpValues[1].level, saveFile + "nL");  //Nitro lvl
        ES2.Save(powerUpValues[2].level, saveFile + "sL");  //Slowdown lvl
        ES2.Save(powerUpValues[3].level, saveFile + "mL");  //Magnet lvl

        //Cars
        ES2.Save(carManager.m_currentCar, saveFile + "cC");     //currentCar
        ES2.Save(carManager.m_currentSkin, saveFile + "cS");    //currentSkin
        // Each car's flag is stored as "c" plus its index, and each skin as "c<i>s<j>". Reordering
        // m_cars or m_skins moves unlock states to other entries.
        for(int i = 0; i < carManager.m_cars.Count; i++) {      //Cars: unlocked
            ES2.Save(carManager.m_cars[i].m_unlocked, saveFile + "c" + i);
            for(int j = 0; j < carManager.m_cars[i].m_skins.Count; j++) {   //Skins: unlocked
                ES2.Save(carManager.m_cars[i].m_skins[j].m_unlocked, saveFile + "c" + i + "s" + j);
            }
        }
    }

    /// <summary>
    /// Does nothing when no save file exists, so fields keep their default or Inspector values.
    /// When the file exists, a missing tag resets its field to 0 or false.
    /// </summary>
    public void Load() {
        if(ES2.Exists("GameData.txt")) {
            if(ES2.Exists(saveFile + "hs"))
                highscore = ES2.Load<int>(saveFile + "hs");
            else
                highscore = 0;

            if(ES2.Exists(saveFile + "tC"))
                totalCoins = ES2.Load<int>(saveFile + "tC");
            else
                totalCoins = 0;

            if(ES2.Exists(saveFile + "tDD"))
                totalDistanceDriven = ES2.Load<float>(saveFile + "tDD");
            else
                totalDistanceDriven = 0f;

            if(ES2.Exists(saveFile + "tGP"))
                totalGamesPlayed = ES2.Load<int>(saveFile + "tGP");
            else
                totalGamesPlayed = 0;

            if(ES2.Exists(saveFile + "iP"))
                isPremium = ES2.Load<bool>(saveFile + "iP");
            else
                isPremium = false;


            if(ES2.Exists(saveFile + "he"))
                headstart = ES2.Load<int>(saveFile + "he");
            else 
                headstart = 0;

            if(ES2.Exists(saveFile + "re"))
                revive = ES2.Load<int>(saveFile + "re");
            else
                revive = 0;


            //load powerupLevels
            if(ES2.Exists(saveFile + "bL"))
                powerUpValues[0].level = ES2.Load<int>(saveFile + "bL");
            else
                powerUpValues[0].level = 0;

            if(ES2.Exists(saveFile + "nL"))
                powerUpValues[1].level = ES2.Load<int>(saveFile + "nL");
            else
                powerUpValues[1].level = 0;

            if(ES2.Exists(saveFile + "sL"))
                powerUpValues[2].level = ES2.Load<int>(saveFile + "sL");
            else
                powerUpValues[2].level = 0;

            if(ES2.Exists(saveFile + "mL"))
                powerUpValues[3].level = ES2.Load<int>(saveFile + "mL");
            else
                powerUpValues[3].level = 0;

            //Cars, only if main saveFile exists
            if(ES2.Exists(saveFile + "cC"))
                carManager.m_currentCar = ES2.Load<int>(saveFile + "cC");
            else
                carManager.m_currentCar = 0;

            if(ES2.Exists(saveFile + "cS"))
                carManager.m_currentSkin = ES2.Load<int>(saveFile + "cS");
            else
                carManager.m_currentSkin = 0;

            // Unlike the fields above, a missing car or skin tag leaves the unlock flag at its
            // current value rather than forcing it to false.
            for(int i = 0; i < carManager.m_cars.Count; i++) {
                if(ES2.Exists(saveFile + "c" + i) == true) {    //Cars
                    carManager.m_cars[i].m_unlocked = ES2.Load<bool>(saveFile + "c" + i);
                }
                for(int j = 0; j < carManager.m_cars[i].m_skins.Count; j++) {   //Skins
                    string saveFileEntry = saveFile + "c" + i + "s" + j;
                    if(ES2.Exists(saveFileEntry) == true) {
                        carManager.m_cars[i].m_skins[j].m_unlocked = ES2.Load<bool>(saveFileEntry);
                    }
                }
            }
        }
    }

    /// <summary>
    /// PlayerPrefs.Save writes the pending values to disk now rather than waiting for the
    /// application to quit.
    /// </summary>
    public void SavePlayerPrefs() {
        PlayerPrefs.SetInt("ControlScheme", controlScheme);
        SetBool("PlayMusic", playMusic);
        SetBool("PlaySounds", playSounds);
        SetBool("AutoLogin", autoLogin);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// With no stored values, the defaults are control scheme 0, music and sounds on, and
    /// auto-login off.
    /// </summary>
    public void LoadPlayerPrefs() {
        if(PlayerPrefs.HasKey("ControlScheme"))
            controlScheme = PlayerPrefs.GetInt("ControlScheme");
        else
            controlScheme = 0;
        playMusic = GetBool("PlayMusic", true);
        playSounds = GetBool("PlaySounds", true);
        autoLogin = GetBool("AutoLogin", false);
    }

    /// <summary>
    /// PlayerPrefs has no bool type, so a bool is stored as the int 1 or 0.
    /// </summary>
    public static void SetBool(string name, bool booleanValue) {
        PlayerPrefs.SetInt(name, booleanValue ? 1 : 0);
    }

    //Get a bool, returns false if it doesnt exist
    public static bool GetBool(string name) {
        // GetInt returns 0 for a missing key, so a missing key reads as false; so does any stored
        // value other than 1.
        return PlayerPrefs.GetInt(name) == 1 ? true : false;
    }

    //Get a bool. Allow user to specify a default value
    public static bool GetBool(string name, bool defaultValue) {
        // The key check is needed because the one-argument overload cannot tell a missing key from
        // a stored false.
        if(PlayerPrefs.HasKey(name)) {
            return GetBool(name);
        }
        return defaultValue;
    }
}
