/*
 * Holds the UI references for a power-up shop entry plus a focus flag that other code reads and
 * sets.
 */
using UnityEngine;

public class ShopItemPowerUp : MonoBehaviour {
    public UISprite icon;
    public GameObject buttonUpgrade;

    public UILabel name;
    public UILabel amount;
    public UILabel duration;
    public UILabel cost;
    public UISlider level;

    private bool hasFocus;

    public bool HasFocus
    {
        get { return hasFocus; }
        set { hasFocus = value; }
    }
}
