/*
 * Drives a car selection screen with a slowly spinning preview car, paging through the car list
 * with wrap-around, skin color toggles, status labels and a buy confirmation window. The viewed
 * car and skin are kept apart from the manager's current ones. They are copied across only when an
 * owned combination is selected or a purchase succeeds. Each label update also stores the offered
 * price in buyCost, which SelectCar and OnBuy later read. The preview is shown by swapping the
 * child mesh and loading a texture from Resources into the material.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class CarViewer : MonoBehaviour {

    private MeshFilter m_meshFilter;

    public CarManager carManager;
    public CarController carController;

    public Material m_carMaterial;
    public GameObject colorTogglePrefab;

    public UIGrid gridColorToggles;
    public UIGrid gridPageIndicator;

    public UILabel labelSelect;
    public UILabel labelCost;

    public UIWidget windowBuy;
    public UILabel labelBuyHeadline;
    public UILabel labelBuyMessage;

    /// <summary>
    /// Index into carManager.m_cars of the previewed car; it can differ from the manager's current
    /// car until that car is selected or bought.
    /// </summary>
    private int m_viewedCar = 0;
    /// <summary>
    /// Index into the viewed car's skin list. ChangeCar sets it to the manager's current skin for
    /// the current car, and to 0 for any other car.
    /// </summary>
    private int m_viewedSkin = 0;

    /// <summary>
    /// Price last offered by the labels, either a car price or a skin price. ChangeCar or
    /// OnChangeSkin sets it, and SelectCar and OnBuy read it.
    /// </summary>
    private int buyCost;

    /// <summary>
    /// Filled once in Awake in child order; ChangeCar treats position i as skin i of the viewed
    /// car.
    /// </summary>
    private List<UIToggle> colorToggles = new List<UIToggle>();
    private List<UISprite> pageIndicators = new List<UISprite>();

    /// <summary>
    /// Toggle picked last through OnChangeSkin; it is switched off by hand when another one is
    /// picked, so only one stays on.
    /// </summary>
    private UIToggle previousToggle;

    private string str_buyHeadline = "Buy?";
    private string str_buyHeadline_Nuts = "Not enough nuts!";

    /// <summary>
    /// The asterisk matches the prefix written before prices in labelCost.
    /// </summary>
    private string str_buy = "Buy for *";
    private string str_buy_Nuts = "Go to the store to buy more nuts?";
    
	// Use this for initialization
	void Awake () {
        m_meshFilter = GetComponentInChildren<MeshFilter>();

        colorToggles.AddRange(gridColorToggles.GetComponentsInChildren<UIToggle>());
        pageIndicators.AddRange(gridPageIndicator.GetComponentsInChildren<UISprite>());
	}
	
	// Update is called once per frame
	void Update () {
        // Turns the preview 10 degrees per second around the vertical axis, whatever the frame
        // rate.
        transform.Rotate(Vector3.up, Time.deltaTime * 10f);	
	}

    public void OnEnable()
    {
        // Rebuilds labels, toggles and preview for the last viewed car, which OnDisable resets to
        // the current car.
        ChangeCar(m_viewedCar);

        NGUITools.SetActive(windowBuy.gameObject, false);
    }

    private void OnDisable()
    {
        // Leaving the screen drops any unbought preview, so the next OnEnable starts at the
        // current car and skin.
        m_viewedCar = carManager.m_currentCar;
        m_viewedSkin = carManager.m_currentSkin;

        // Puts back the current skin's texture, undoing any preview texture set while browsing.
        m_carMaterial.mainTexture = Resources.Load<Texture2D>("Textures/Cars/" + carManager.m_cars[carManager.m_currentCar].m_skins[carManager.m_currentSkin].m_texture);
    }

    public void OnChangeSkin()
    {
        // Clicking the toggle that is already chosen goes to the else branch, which forces it back
        // on, so a toggle cannot be switched off.
        if (UIToggle.current != previousToggle)
        {
            if (previousToggle != null)
            {
                previousToggle.value = false;
            }

            previousToggle = UIToggle.current;
            

            string name = UIToggle.current.name;

            // Only the last character of the toggle's name is read as the skin index, so names
            // must end in one digit. A name ending in 3 selects skin 3, and a non-digit ending
            // makes int.Parse throw.
            int index = int.Parse(name.Substring(name.Length - 1));

            m_viewedSkin = index;

            // For the current car, the labels show either Selected or an offer for the skin.
            // Another owned car offers the skin. An unowned car offers itself on skin 0, or shows
            // the skin price dimmed with Buy car first.
            if (m_viewedCar == carManager.m_currentCar)
            {
                if (m_viewedSkin == carManager.m_currentSkin)
                {
                    labelSelect.text = "Selected";
                    labelCost.text = string.Empty;
                }
                else
                {
                    if (carManager.m_cars[m_viewedCar].m_skins[m_viewedSkin].m_unlocked)
                    {
                        labelSelect.text = "Tap to select";
                        labelCost.text = string.Empty;
                    }
                    else
                    {
                        labelSelect.text = "Tap to buy";
                        buyCost = carManager.m_cars[m_viewedCar].m_skins[m_viewedSkin].m_cost;
                        labelCost.text = "*" + buyCost.ToString();
                        labelCost.color = new Color(labelCost.color.r, labelCost.color.g, labelCost.color.b, 1f);
                    }
                }
            }
            else
            {
                if (carManager.m_cars[m_viewedCar].m_unlocked)
                {
                    if (carManager.m_cars[m_viewedCar].m_skins[m_viewedSkin].m_unlocked)
                    {
                        labelSelect.text = "Tap to select";
                        labelCost.text = string.Empty;
                    }
                    else
                    {
                        labelSelect.text = "Tap to buy";

                        buyCost = carManager.m_cars[m_viewedCar].m_skins[m_viewedSkin].m_cost;
                        labelCost.text = "*" + buyCost.ToString();
                        labelCost.color = new Color(labelCost.color.r, labelCost.color.g, labelCost.color.b, 1f);
                    }
                }
                else
                {
                    if (m_viewedSkin > 0)
                    {
                        labelSelect.text = "Buy car first";

                        buyCost = carManager.m_cars[m_viewedCar].m_skins[m_viewedSkin].m_cost;
                        labelCost.text = "*" + buyCost;
                        // Half alpha marks a price that cannot be paid until the car is bought.
                        labelCost.color = new Color(labelCost.color.r, labelCost.color.g, labelCost.color.b, 0.5f);
                    }
                    else
                    {
                        labelSelect.text = "Tap to buy";

                        buyCost = carManager.m_cars[m_viewedCar].m_cost;
                        labelCost.text = "*" + buyCost;
                        labelCost.color = new Color(labelCost.color.r, labelCost.color.g, labelCost.color.b, 1f);
                    }
                }
            }
            // The preview texture follows every new toggle choice, whether the skin is owned or
            // not.
            m_carMaterial.mainTexture = Resources.Load<Texture2D>("Textures/Cars/" + carManager.m_cars[m_viewedCar].m_skins[m_viewedSkin].m_texture);
        }
        else
        {
            UIToggle.current.value = true;
        }
    }

    private bool CarAvailable(int carIndex)
    {
        if (carManager.m_cars[carIndex].m_unlocked)
        {
            return true;
        }

        return false;
    }

    private void ChangeCar(int carIndex)
    {
        if (m_viewedCar == carManager.m_currentCar)
        {
            m_viewedSkin = carManager.m_currentSkin;
            labelSelect.text = "Selected";
            labelCost.text = string.Empty;
        }
        else
        {
            if (carManager.m_cars[m_viewedCar].m_unlocked)
            {
                labelSelect.text = "Tap to select";
                labelCost.text = string.Empty;
            }
            else
            {
                labelSelect.text = "Tap to buy";

                buyCost = carManager.m_cars[m_viewedCar].m_cost;
                labelCost.text = "*" + buyCost.ToString();
                labelCost.color = new Color(labelCost.color.r, labelCost.color.g, labelCost.color.b, 1f);
            }

            // Any car other than the current one opens on skin 0, so a locked car's offer here is
            // the car price.
            m_viewedSkin = 0;
        }

        // Page indicators
        for (int i = 0; i < pageIndicators.Count; i++)
        {
            // Every indicator is dimmed and then the viewed car's indicator is brightened. This
            // needs at least as many indicators as cars.
            pageIndicators[i].color = new Color(pageIndicators[i].color.r, pageIndicators[i].color.g, pageIndicators[i].color.b, 0.5f);
        }

        pageIndicators[m_viewedCar].color = new Color(pageIndicators[m_viewedCar].color.r, pageIndicators[m_viewedCar].color.g, pageIndicators[m_viewedCar].color.b, 1f);

        // Color toggles
        for (int i = 0; i < colorToggles.Count; i++)
        {
            // Toggles past the car's skin count are cleared and hidden; with 4 toggles and 2
            // skins, toggles 2 and 3 disappear.
            if (i < carManager.m_cars[m_viewedCar].m_skins.Count)
            {
                colorToggles[i].gameObject.SetActive(true);

                if (i == m_viewedSkin)
                {
                    colorToggles[i].value = true;
                }
                else
                {
                    colorToggles[i].value = false;
                }

                // Each toggle shows the skin's two colors on its children named Color1 and Color2.
                colorToggles[i].transform.Find("Color1").GetComponent<UISprite>().color = carManager.m_cars[m_viewedCar].m_skins[i].m_color1;
                colorToggles[i].transform.Find("Color2").GetComponent<UISprite>().color = carManager.m_cars[m_viewedCar].m_skins[i].m_color2;
            }
            else
            {
                colorToggles[i].value = false;
                colorToggles[i].gameObject.SetActive(false);
            }
        }

        m_meshFilter.sharedMesh = carManager.m_cars[carIndex].m_mesh;

        m_carMaterial.mainTexture = Resources.Load<Texture2D>("Textures/Cars/" + carManager.m_cars[carIndex].m_skins[m_viewedSkin].m_texture);
    }

    public void SelectCar()
    {
        SoundManager.PlaySFX(SoundManager.Load("ui-click"));

        // Is the viewed car unlocked already?
        if (carManager.m_cars[m_viewedCar].m_unlocked && carManager.m_cars[m_viewedCar].m_skins[m_viewedSkin].m_unlocked)
        {
            carManager.m_currentCar = m_viewedCar;
            carManager.m_currentSkin = m_viewedSkin;
            labelSelect.text = "Selected";

            carController.BuildCar();
            GameData.Instance.Save();

            
        }
        else
        {
            // A skin of a locked car cannot be bought, so the method returns without opening the
            // window.
            if (m_viewedSkin > 0)
            {
                if (carManager.m_cars[m_viewedCar].m_unlocked)
                {
                    // With buyCost 250 the message reads Buy for *250?; too few coins switches to
                    // the offer to visit the store.
                    if (GameData.Instance.totalCoins >= buyCost)
                    {
                        labelBuyHeadline.text = str_buyHeadline;
                        labelBuyMessage.text = str_buy + buyCost.ToString() + "?";
                    }
                    else
                    {
                        labelBuyHeadline.text = str_buyHeadline_Nuts;
                        labelBuyMessage.text = str_buy_Nuts;
                    }
                }
                else
                {
                    return;
                }
            }
            else
            {
                if (GameData.Instance.totalCoins >= buyCost)
                {
                    labelBuyHeadline.text = str_buyHeadline;
                    labelBuyMessage.text = str_buy + buyCost.ToString() + "?";
                }
                else
                {
                    labelBuyHeadline.text = str_buyHeadline_Nuts;
                    labelBuyMessage.text = str_buy_Nuts;
                }
            }

            NGUITools.SetActive(windowBuy.gameObject, true);
        }
    }

    public void OnBuy()
    {
        SoundManager.PlaySFX(SoundManager.Load("ui-click"));

        // The balance is checked again here; when it is short, the window closes and the store
        // opens instead.
        if (GameData.Instance.totalCoins >= buyCost)
        {
            GameData.Instance.totalCoins -= buyCost;

            // For a locked car, the car itself is bought; for an owned car, the viewed skin is
            // bought. Either way the combination becomes current and is saved.
            if (carManager.m_cars[m_viewedCar].m_unlocked)
            {
                carManager.m_cars[m_viewedCar].m_skins[m_viewedSkin].m_unlocked = true;
            }
            else
            {
                carManager.m_cars[m_viewedCar].m_unlocked = true;
            }

            carManager.m_currentCar = m_viewedCar;
            carManager.m_currentSkin = m_viewedSkin;

            GameData.Instance.Save();

            labelSelect.text = "Selected";
            labelCost.text = string.Empty;

            carController.BuildCar();

            GUIManager.Instance.UpdateShopUI();

            NGUITools.SetActive(windowBuy.gameObject, false);
        }
        else
        {
            NGUITools.SetActive(windowBuy.gameObject, false);

            GUIManager.Instance.OnStore();
        }
    }

    public void OnCancel()
    {
        SoundManager.PlaySFX(SoundManager.Load("ui-back"));

        NGUITools.SetActive(windowBuy.gameObject, false);
    }

    public void NextCar()
    {
        SoundManager.PlaySFX(SoundManager.Load("ui-click"));

        // Wraps around, so with 3 cars index 2 goes to 0.
        if (m_viewedCar < carManager.m_cars.Count - 1)
        {
            m_viewedCar += 1;
        }
        else
        {
            m_viewedCar = 0;
        }

        ChangeCar(m_viewedCar);
    }

    public void PreviousCar()
    {
        SoundManager.PlaySFX(SoundManager.Load("ui-click"));

        // Wraps around, so index 0 goes to the last car.
        if (m_viewedCar > 0)
        {
            m_viewedCar -= 1;
        }
        else
        {
            m_viewedCar = carManager.m_cars.Count - 1;
        }

        ChangeCar(m_viewedCar);
    }
}
