/*
 * A shop entry for one power-up type that forwards its UI events to the GUI manager. OnBuy
 * notifies the GUI only when GameData's BuyItem returns true. OnDeselect first plays its
 * children's height tweens backwards.
 */
using UnityEngine;
using System;

[Serializable]
public class ShopItem : MonoBehaviour {
    public enum Type
    {
        Headstart,
        Revive,
        Magnet,
        Nitro,
        Slowdown,
        Bomb
    }

    public Type type;

    public GameObject icon;
    public GameObject buttonOpen;
    public UIButton buttonBuy;

    public UILabel name;
    public UILabel amount;
    public UILabel duration;
    public UILabel cost;
    public UILabel description;
    public UISlider level;

    private bool hasFocus;

    public bool HasFocus
    {
        get { return hasFocus; }
        set { hasFocus = value; }
    }

    public void OnSelect()
    {
        GUIManager.Instance.OnShopItemSelect(this);
    }

    public void OnDeselect()
    {
        TweenHeight[] tweeners = GetComponentsInChildren<TweenHeight>();

        foreach (TweenHeight tweener in tweeners)
        {
            tweener.Play(false);
        }

        GUIManager.Instance.OnShopItemDeselect(this);
    }

    public void OnBuy()
    {
        if (GameData.Instance.BuyItem(type))
        {
            GUIManager.Instance.OnShopItemBuy(this);
        }
    }
}
