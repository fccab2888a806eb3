/*
 * Connects shop buttons to the Unibill purchasing library and applies the results to saved game
 * data. Start subscribes and initialises only when the inventory resource loads; otherwise the
 * object disables itself. Each request shows a contacting message and starts a 15 second timeout
 * coroutine, which every purchase, cancel, fail and restore callback stops by name. Completed
 * purchases either set the premium flag or add a nut package's amount, then save and show a short
 * success message.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UnibillController : MonoBehaviour {
    private int selectedItemIndex;
    private PurchasableItem[] items;
    private bool isContacting;
    private static Dictionary<string, int> purchaseValues;

    string contacting = "Contacting store...";
    string restoreSuccessfull = "Restored purchases";
    string restoreFailed = "Failed to contact store";
    string restoreNothing = "Found no purchases to restore";
    string purchaseSuccessfull = "Purchase successfull";

    void Start()
    {
        if (Resources.Load("unibillInventory.json") == null)
        {
            gameObject.SetActive(false);
        }
        else
        {
            Unibiller.onBillerReady += onBillerReady;
            Unibiller.onTransactionsRestored += onTransactionsRestored;
            Unibiller.onPurchaseCancelled += onCancelled;
            Unibiller.onPurchaseFailed += onFailed;
            Unibiller.onPurchaseComplete += onPurchased;

            Unibiller.Initialise();
        }
    }

    void onBillerReady(UnibillState state)
    {
    }

    void onTransactionsRestored(bool success)
    {
        // The timeout is stopped first so it cannot overwrite the result with the failure text.
        StopCoroutine("TimeOutCounter");

        if (success)
        {
            // Restore checks a single item: premium is set when its purchase count is above zero
            // and cleared otherwise.
            if (Unibiller.GetPurchaseCount("com.zallenex.madroaddriver.removeads") > 0)
            {
                GameData.Instance.isPremium = true;

                GUIManager.Instance.ShowInfoScreen(restoreSuccessfull);

                GUIManager.Instance.OnStore();
            }
            else
            {
                GameData.Instance.isPremium = false;

                GUIManager.Instance.ShowInfoScreen(restoreNothing);
            }

            GameData.Instance.Save();
            GUIManager.Instance.HideInfoScreen(3f);
        }
        else
        {
            GUIManager.Instance.ShowInfoScreen(restoreFailed);
            GUIManager.Instance.HideInfoScreen(3f);
        }
    }

    void onPurchased(PurchasableItem item)
    {
        StopCoroutine("TimeOutCounter");

        if (item.Id == "com.zallenex.madroaddriver.removeads")
        {
            GameData.Instance.isPremium = true;
            GA.API.Business.NewEvent("IAP:RemoveAds", "USD", 99);
        }
        else
        {
            // Ids are matched exactly. An unlisted id leaves packageNum at -1, so no nuts are
            // added, but the data is still saved and success is shown.
            int packageNum = -1;

            switch (item.Id)
            {
                case "com.zallenex.madroaddriver.nuts1":
                    packageNum = 0;
                    GA.API.Business.NewEvent("IAP:Nuts", "USD", 99);
                    break;
                case "com.zallenex.madroaddriver.nuts2":
                    packageNum = 1;
                    GA.API.Business.NewEvent("IAP:Nuts", "USD", 199);
                    break;
                case "com.zallenex.madroaddriver.nuts3":
                    GA.API.Business.NewEvent("IAP:Nuts", "USD", 399);
                    packageNum = 2;
                    break;
            }

            if (packageNum > -1)
            {
                // The amount comes from the GUI manager's package list at index 0 to 2. It is
                // added both to the saved coins and to the biller's Nuts balance.
                int amount = GUIManager.Instance.GetNutAmount(packageNum);

                GameData.Instance.totalCoins += amount;

                Unibiller.CreditBalance("Nuts", amount);

                GUIManager.Instance.UpdateShopUI();
            }
        }
        
        GameData.Instance.Save();

        GUIManager.Instance.ShowInfoScreen(purchaseSuccessfull);
        GUIManager.Instance.HideInfoScreen(3f);
    }

    int GetNutsAmountFromName(string name)
    {
        int amount = 0;

        // A name that is not a whole number gives 0.
        int.TryParse(name, out amount);

        return amount;
    }

    void onCancelled(PurchasableItem item)
    {
        StopCoroutine("TimeOutCounter");

        // Cancel and failure only hide the info screen, with no message.
        GUIManager.Instance.HideInfoScreen();
    }

    void onFailed(PurchasableItem item)
    {
        StopCoroutine("TimeOutCounter");

        GUIManager.Instance.HideInfoScreen();
    }

    public void OnRemoveAds()
    {
        SoundManager.PlaySFX(SoundManager.Load("ui-click"));

        Unibiller.initiatePurchase("com.zallenex.madroaddriver.removeads", string.Empty);
        GUIManager.Instance.ShowInfoScreen(contacting);

        // Started by name so the callbacks can stop it with StopCoroutine using the same string.
        StartCoroutine("TimeOutCounter");
    }

    public void OnBuyNuts1()
    {
        SoundManager.PlaySFX(SoundManager.Load("ui-click"));
        
        Unibiller.initiatePurchase("com.zallenex.madroaddriver.nuts1", string.Empty);
        GUIManager.Instance.ShowInfoScreen(contacting);

        StartCoroutine("TimeOutCounter");
    }

    public void OnBuyNuts2()
    {
        SoundManager.PlaySFX(SoundManager.Load("ui-click"));
        
        Unibiller.initiatePurchase("com.zallenex.madroaddriver.nuts2", string.Empty);
        GUIManager.Instance.ShowInfoScreen(contacting);

        StartCoroutine("TimeOutCounter");
    }

    public void OnBuyNuts3()
    {
        SoundManager.PlaySFX(SoundManager.Load("ui-click"));

        Unibiller.initiatePurchase("com.zallenex.madroaddriver.nuts3", string.Empty);
        GUIManager.Instance.ShowInfoScreen(contacting);

        StartCoroutine("TimeOutCounter");
    }

    public void OnRestorePurchases()
    {
        SoundManager.PlaySFX(SoundManager.Load("ui-click"));

        Unibiller.restoreTransactions();
        GUIManager.Instance.ShowInfoScreen(contacting);

        StartCoroutine("TimeOutCounter");
    }

    /// <summary>
    /// Waits 15 seconds of scaled time; unless a callback stops it first, it shows the failure text
    /// for 3 seconds.
    /// </summary>
    IEnumerator TimeOutCounter()
    {
        yield return new WaitForSeconds(15f);
        TimeOut();
    }
    void TimeOut()
    {
        GUIManager.Instance.ShowInfoScreen(restoreFailed);
        GUIManager.Instance.HideInfoScreen(3f);
    }
}
