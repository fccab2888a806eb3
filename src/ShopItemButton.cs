/*
 * Holds an integer, -1 until set, that a click passes to the GUI manager's shop buy handler.
 */
using UnityEngine;

public class ShopItemButton : MonoBehaviour {

    private int _intValue = -1;

    public int ButtonIntValue
    {
        get { return _intValue; }
        set { _intValue = value; }
    }

	private void OnClick () {
        GUIManager.Instance.OnShopItemBuy(ButtonIntValue);
	}
}
