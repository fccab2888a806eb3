/*
 * Holds the UI references and nut count shown for one nut package.
 */
using UnityEngine;

public class ShopItemNutPackage : MonoBehaviour {
    public UISprite icon;
    public UILabel amountLabel;
    public UILabel nameLabel;
    public UILabel costLabel;
    public int nutAmount;
}
