using UnityEngine;

public class ShopItemNuts : MonoBehaviour {
    public UILabel nameLabel;
    public UILabel costLabel;
    public int nuts;

    private void OnBuyNuts()
    {
        // The credit is saved straight away so it is kept even if the game closes.
        GameData.Instance.totalCoins += nuts;
        GameData.Instance.Save();
    }

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
