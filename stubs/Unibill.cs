// Plain stand-in for the Unibill billing service (no store is reached and nothing is ever paid):
// it reads the store inventory from Resources, answers every purchase as failed and every restore
// with no purchases, on the next frame as a store's reply comes. Only a test's own call to
// CompletePurchaseForTest completes a purchase.
using System;
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

public enum UnibillState
{
	SUCCESS,
	SUCCESS_WITH_ERRORS,
	CRITICAL_ERROR
}

public class PurchasableItem
{
	public string Id;
	public string localizedPriceString;
}

public static class Unibiller
{
	static Dictionary<string, PurchasableItem> s_items;
	static Dictionary<string, int> s_purchases;
	static Dictionary<string, decimal> s_balances;

	public static bool Initialised;
	public static event Action<UnibillState> onBillerReady;
	public static event Action<bool> onTransactionsRestored;
	public static event Action<PurchasableItem> onPurchaseCancelled;
	public static event Action<PurchasableItem> onPurchaseFailed;
	public static event Action<PurchasableItem> onPurchaseComplete;

	class Replies : MonoBehaviour
	{
		public static Replies instance;
		public List<Action> pending = new List<Action> ();

		void Update ()
		{
			List<Action> due = new List<Action> (pending);
			pending.Clear ();
			foreach (Action reply in due) reply ();
		}
	}

	static void Reply (Action reply)
	{
		if (Replies.instance == null) {
			GameObject go = new GameObject ("UnibillReplies");
			UnityEngine.Object.DontDestroyOnLoad (go);
			Replies.instance = go.AddComponent<Replies> ();
		}
		Replies.instance.pending.Add (reply);
	}

	public static void Initialise ()
	{
		s_items = new Dictionary<string, PurchasableItem> ();
		s_purchases = new Dictionary<string, int> ();
		s_balances = new Dictionary<string, decimal> ();
		TextAsset inventory = Resources.Load ("unibillInventory.json") as TextAsset;
		using (JsonDocument doc = JsonDocument.Parse (inventory.text)) {
			foreach (JsonElement item in doc.RootElement.GetProperty ("items").EnumerateArray ()) {
				PurchasableItem p = new PurchasableItem ();
				p.Id = item.GetProperty ("id").GetString ();
				p.localizedPriceString = item.GetProperty ("price").GetString ();
				s_items[p.Id] = p;
			}
		}
		Initialised = true;
		// onBillerReady fires before Initialise returns, always with SUCCESS, so handlers must be
		// attached beforehand; Unibill reports readiness later, once the store answers.
		if (onBillerReady != null) onBillerReady (UnibillState.SUCCESS);
	}

	public static PurchasableItem GetPurchasableItemById (string id)
	{
		PurchasableItem item;
		return s_items != null && s_items.TryGetValue (id, out item) ? item : null;
	}

	public static void initiatePurchase (string id, string developerPayload)
	{
		PurchasableItem item = GetPurchasableItemById (id);
		Reply (() => { if (onPurchaseFailed != null) onPurchaseFailed (item); });
	}

	internal static void CompletePurchaseForTest (string id)
	{
		PurchasableItem item = GetPurchasableItemById (id);
		s_purchases[id] = GetPurchaseCount (id) + 1;
		Reply (() => { if (onPurchaseComplete != null) onPurchaseComplete (item); });
	}

	public static void restoreTransactions ()
	{
		Reply (() => { if (onTransactionsRestored != null) onTransactionsRestored (true); });
	}

	public static int GetPurchaseCount (string id)
	{
		int count;
		return s_purchases != null && s_purchases.TryGetValue (id, out count) ? count : 0;
	}

	public static decimal GetCurrencyBalance (string currency)
	{
		decimal balance;
		return s_balances != null && s_balances.TryGetValue (currency, out balance) ? balance : 0;
	}

	public static void CreditBalance (string currency, decimal amount)
	{
		if (s_balances != null) s_balances[currency] = GetCurrencyBalance (currency) + amount;
	}

	public static void DebitBalance (string currency, decimal amount)
	{
		if (s_balances != null) s_balances[currency] = GetCurrencyBalance (currency) - amount;
	}

	public static void clearTransactions ()
	{
		if (s_purchases != null) s_purchases.Clear ();
	}
}
