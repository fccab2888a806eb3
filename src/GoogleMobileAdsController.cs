/*
 * Shows a bottom banner ad to non-premium players on menus, score and pause screens, and hides it
 * during play and credits. Start builds the banner once, sized by screen resolution, and requests
 * an ad. The load callbacks set adsAvailable, which ShowBanner checks so that an ad that never
 * loaded stays hidden. GameManager state events drive the show and hide calls; they are subscribed
 * in OnEnable and removed in OnDisable.
 */
using UnityEngine;
using GoogleMobileAds.Api;
using System.Collections;

public class GoogleMobileAdsController : MonoBehaviour{

    BannerView bannerView;
    bool adsAvailable;
    bool isConnectedToInternet;

    /// <summary>
    /// Polls the ping every 0.1 seconds for up to 5 seconds; a reply in that time sets
    /// isConnectedToInternet, otherwise it is cleared.
    /// </summary>
    private IEnumerator CheckConnectionToMasterServer(){
        Ping pingMasterServer = new Ping("203.0.113.24");

        Debug.Log(pingMasterServer.ip);
        
        float startTime = Time.time;
        while (!pingMasterServer.isDone && Time.time < startTime + 5f) {
            yield return new WaitForSeconds(0.1f);
        }
        if (pingMasterServer.isDone){
            isConnectedToInternet = true;
            Debug.Log("Connected to Internet");
        }
        else{
            isConnectedToInternet = false;
            Debug.Log("Not connected to Internet");
        }
    }

    void Start(){

        string adUnitId = "ca-app-pub-0000000000000000/0000000000";
        
        if (!GameData.Instance.isPremium){
            Vector2 screenSize;
            screenSize.x = Screen.width;
            screenSize.y = Screen.height;
            // Example: a 1280x720 screen takes the IAB banner; 800x1024 fails the first test and,
            // being taller than 768, gets a leaderboard; 800x480 falls back to the standard
            // banner.
            if (screenSize.x >= 1024 && screenSize.y > 640){
                bannerView = new BannerView(adUnitId, AdSize.IABBanner, AdPosition.Bottom);
            }
            else{
                if (screenSize.y > 768){
                    bannerView = new BannerView(adUnitId, AdSize.Leaderboard, AdPosition.Bottom);
                }
                else{
                    bannerView = new BannerView(adUnitId, AdSize.Banner, AdPosition.Bottom);
                }
            }
            // Handlers are attached before LoadAd so the load outcome reaches adsAvailable.
            bannerView.AdLoaded += HandleAdLoaded;
            bannerView.AdFailedToLoad += HandleAdFailedToLoad;
            RequestBanner();
        }
    }

    void OnEnable () {
        GameManager.onScoreScreen += OnEnterScore;
        GameManager.onEnterMainMenu += OnEnterMainMenu;
        GameManager.onEnterPlay += OnEnterPlay;
        GameManager.onPause += OnEnterPause;
        GameManager.onResume += OnEnterPlay;
    }

    void OnDisable () {
        GameManager.onScoreScreen -= OnEnterScore;
        GameManager.onEnterMainMenu -= OnEnterMainMenu;
        GameManager.onEnterPlay -= OnEnterPlay;
        GameManager.onPause -= OnEnterPause;
        GameManager.onResume -= OnEnterPlay;
    }

    void OnEnterScore () {
        ShowBanner();
    }

    void OnEnterMainMenu () {
        ShowBanner();
    }

    void OnEnterPlay () {
        HideBanner();
    }

    void OnEnterPause () {
       ShowBanner();
    }

    public void OnEnterCredits(){
       HideBanner();
    }

    public void OnCloseCredits(){
       ShowBanner();
    }

    void RequestBanner() {
        AdRequest request = new AdRequest.Builder().Build();
        bannerView.LoadAd(request);
    }

    /// <summary>
    /// Premium players and banners that have not loaded are hidden rather than shown. The null
    /// checks cover premium players, for whom Start builds no banner, and events that arrive after
    /// OnEnable but before Start.
    /// </summary>
    void ShowBanner() {
        if (!GameData.Instance.isPremium){
            if (adsAvailable) {
                if (bannerView != null) {
                    bannerView.Show();
                }
            }
            else {
                if (bannerView != null) {
                    bannerView.Hide();
                }
            }
        }
        else{
            if (bannerView != null) {
                bannerView.Hide();
            }
        }
    }

    void HideBanner() {
        if (bannerView != null) {
            bannerView.Hide();
        }
    }

    public void HandleAdLoaded(object sender, System.EventArgs args) {
        adsAvailable = true;
        // A loaded banner shows itself, so one that loads during play is hidden again.
        if (GameManager.currentState == GameManager.GameStates.gamePlaying) {
            HideBanner();
        }
    }
    public void HandleAdFailedToLoad(object sender, AdFailedToLoadEventArgs args) {
        adsAvailable = false;
    }
    public void HandleAdOpened(object sender, System.EventArgs args) {
    }
    void HandleAdClosing(object sender, System.EventArgs args) {
    }
    public void HandleAdClosed(object sender, System.EventArgs args) {
    }
    public void HandleAdLeftApplication(object sender, System.EventArgs args) {
    }}
