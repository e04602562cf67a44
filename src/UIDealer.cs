/*
 * Runs the dealer screen, where the player browses every truck in GameController's catalogue,
 * previews one, and buys or unlocks it. Opening the panel rebuilds a toggle list with one
 * DealerSingleTruck item per catalogue entry, each holding a reference back to this panel.
 * SelectTruck stores the chosen TruckObject, spawns its preview model, fills the stat texts and
 * shows either the coin buy button or the star unlock button. BuySelectedTruck passes the purchase
 * to the payment system. PurchaseSuccessful turns the selection into a new owned TruckData with
 * its fixed mods, raises OnTruckPurchased, saves and goes back. The preview model is shared with
 * the garage: each panel destroys the other's model before spawning its own.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Jalnovio;

public class UIDealer : AnimatedPanel
{
    public delegate void TruckChangedAction();
    public static event TruckChangedAction OnTruckChanged;

    public delegate void TruckPurchasedAction();
    /// <summary>
    /// Raised by PurchaseSuccessful after the new truck is in the profile and its fixed mods are
    /// attached, before the profile is saved.
    /// </summary>
    public static event TruckPurchasedAction OnTruckPurchased;

    [Header("Buttons")]
    public Button buyButton;
    public Button unlockButton;
    public Button rideButton;

    public Text buyLabel;
    public Text buyPrice;
    public Text unlockButtonLevel;
    public Text unlockPrice;

    [Header("Trucks list")]
    public RectTransform trucksListContainer;
    public RectTransform truckItemPrefab;

    [Header("Other")]
    public Camera renderTextureCam;
    public UIWorkshop workshop;
    public UIGarage garage;
    public GameObject truckModel;

    /// <summary>
    /// The catalogue entry last passed to SelectTruck; BuySelectedTruck and PurchaseSuccessful both
    /// read it, so a truck must be selected first.
    /// </summary>
    TruckObject selectedTruck;

    [Header("Prametrs")]
    public Text maxSpeed;
    public Text maxFuel;
    public Text engine;
    public Text gears;
    public Text mass;
    public Text durability;
    public Text actualFuel;
    public Text actualDurability;

    /// <summary>
    /// The null branch returns the same value as the field, so the getter is a plain read of
    /// selectedTruck.
    /// </summary>
    public TruckObject selectedTruckInGarage
    {
        get
        {
            if (selectedTruck != null)
            {
                return selectedTruck;
            }

            return null;
        }
        set
        {
            selectedTruck = value;
        }
    }

    /// <summary>
    /// A full open rebuilds the list, shows the dealer tutorial popup and logs a list-view
    /// analytics event.
    /// </summary>
    public override void Open(Dictionary<string, object> panelParams = null)
    {
        ShowPanel(true);
        base.Open(panelParams);
        TutorialManager.ShowTutorialPopup("dealer");
        MGAnalytics.getInstance().Firebase_LogViewList("Dealer");
    }

    /// <summary>
    /// Resuming passes false, so the existing list items and the current selection are kept.
    /// </summary>
    public override void Resume()
    {
        ShowPanel(false);
        base.Open();
    }

    public override void Pause()
    {
        HidePanel();
        base.Close();
    }

    public override void Close()
    {
        HidePanel();
        base.Close();
    }

    void ShowPanel(bool refreshTruck)
    {
        gameObject.SetActive(true);
        
        if (refreshTruck)
        {
            //Delete all trucks from truck list
            for (int i = trucksListContainer.childCount - 1; i >= 0; i--)
            {
                Destroy(trucksListContainer.GetChild(i).gameObject);
            }

            //Create all trucktes in trucks list
            for (int i = 0; i < GameController.Instance.trucksList.Count; i++)
            {
                TruckObject truck = GameController.Instance.trucksList[i];
                RectTransform truckItem = Instantiate(truckItemPrefab);
                // SetParent keeps the world transform by default, so scale and local position are
                // reset afterwards to sit cleanly in the container's layout.
                truckItem.SetParent(trucksListContainer);
                truckItem.GetComponent<RectTransform>().localScale = Vector3.one;
                truckItem.GetComponent<RectTransform>().localPosition = Vector3.zero;
                DealerSingleTruck ds = truckItem.GetComponent<DealerSingleTruck>();
                ds.truck = truck;
                ds.dealer = this;
                // Build runs only after truck and dealer are assigned, so the item can read both.
                ds.Build();
                // A shared ToggleGroup keeps at most one truck item switched on at a time.
                ds.toggle.group = trucksListContainer.GetComponent<ToggleGroup>();
                if (i == 0) ds.toggle.isOn = true;
            }
        }
    }

    void HidePanel()
    {

    }

    public override void CloseAnimationTrigger()
    {
        base.CloseAnimationTrigger();
        gameObject.SetActive(false);
    }

    /// <summary>
    /// A truck counts as unlocked if the player level reaches requiredLevel or the profile already
    /// owns a TruckData for it. For example, at level 5 a truck requiring level 7 that is not owned
    /// stays locked and shows the star unlock price.
    /// </summary>
    public void SelectTruck(TruckObject truck)
    {
        selectedTruck = truck;

        Profile p = GameController.Instance.currentProfile;

        bool locked = true;

        if (p.GetPlayerLevel() >= truck.requiredLevel)
        {
            locked = false;
        }

        foreach (TruckData t in p.trucks)
        {
            if (t.truckObject == selectedTruck)
            {
                locked = false;
            }
        }

        //Show truck model in right panel
        if (truckModel != null) Destroy(truckModel);
        if (garage.truckModel != null) Destroy(garage.truckModel);
        // Loads the dealer prefab from Resources by modelName, placed at the origin and turned 237
        // degrees about the vertical axis.
        truckModel = Instantiate(Resources.Load("TrucksDealer/" + truck.modelName), Vector3.zero, Quaternion.AngleAxis(237, Vector3.up)) as GameObject;
        // The prefab must contain a child named CameraPoint for the vehicle camera to follow.
        Camera.main.GetComponent<EVP.VehicleCameraController>().target = truckModel.transform.Find("CameraPoint").transform;

        maxSpeed.text = selectedTruck.maxSpeed.ToString() + " km/h";
        maxFuel.text = selectedTruck.maxFuel.ToString() + " l";
        engine.text = selectedTruck.engine.ToString() + " HP";
        gears.text = selectedTruck.gears.ToString() + " ";
        // Mass is converted to tonnes and rounded to two decimals, so 15250 is shown as 15.25 T.
        double setMass = System.Math.Round(selectedTruck.mass * 0.001f, 2);
        mass.text = setMass.ToString() + " T";
        durability.text = selectedTruck.durability.ToString() + " %";

        if (locked)
        {
            unlockButtonLevel.text = "level " + selectedTruck.requiredLevel + " required";
            unlockPrice.text = selectedTruck.starPrice.ToString();
            buyButton.gameObject.SetActive(false);
            unlockButton.gameObject.SetActive(true);
        }
        else
        {
            buyPrice.text = selectedTruck.coinPrice.ToString();
            buyButton.gameObject.SetActive(true);
            unlockButton.gameObject.SetActive(false);
        }

        MGAnalytics.getInstance().Firebase_LogViewItem(truck.inapp_name, truck.truckName, "Truck", truck.coinPrice);
    }

    /// <summary>
    /// Repeats SelectTruck's lock test. Locked trucks are charged starPrice in stars and labelled
    /// "Crystals"; unlocked ones are charged in coins. The balance is passed by ref so BuyItem can
    /// change the profile's value in place.
    /// </summary>
    public void BuySelectedTruck()
    {
        Profile p = GameController.Instance.currentProfile;

        bool locked = true;

        if (p.GetPlayerLevel() >= selectedTruck.requiredLevel)
        {
            locked = false;
        }

        foreach (TruckData t in p.trucks)
        {
            if (t.truckObject == selectedTruck)
            {
                locked = false;
            }
        }

        if (locked)
        {
            MGPaymentSystem.GetInstance().BuyItem(selectedTruck, this.gameObject, ref GameController.Instance.currentProfile.profileData.stars, selectedTruck.starPrice, "Crystals");
        }
        else
        {
            MGPaymentSystem.GetInstance().BuyItem(selectedTruck, this.gameObject, ref GameController.Instance.currentProfile.profileData.coins, "Coins");
        }
    }

    /// <summary>
    /// Copies the catalogue stats into a new owned TruckData. The tank starts full and the truck
    /// starts at the environment's first position and rotation.
    /// </summary>
    void PurchaseSuccessful()
    {
        TruckData truckdata = new TruckData(selectedTruck);
        truckdata.maxSpeed = truckdata.truckObject.maxSpeed;
        truckdata.maxFuel = truckdata.truckObject.maxFuel;
        truckdata.engine = truckdata.truckObject.engine;
        truckdata.gears = truckdata.truckObject.gears;
        truckdata.mass = truckdata.truckObject.mass;
        truckdata.durability = truckdata.truckObject.durability;
        truckdata.currentFuel = truckdata.truckObject.maxFuel;

        truckdata.texture = Resources.Load<Sprite>("TrucksImages/" + truckdata.truckObject.image).texture;
        truckdata.position = GameController.Instance.environmentConfiguration.firstPosition;
        truckdata.rotation = GameController.Instance.environmentConfiguration.firstRotation;

        // The new truck becomes the selected truck both in GameController and in the garage panel.
        GameController.Instance.currentProfile.trucks.Add(truckdata);
        GameController.Instance.selectedTruck = truckdata;
        garage.selectedTruckInGarage = truckdata;

        TruckData newTruck = null;

        // Matches by truckName and keeps the last match. Because the new entry was just appended,
        // that match is the new entry even when an older truck has the same name.
        foreach (TruckData t in GameController.Instance.currentProfile.trucks)
        {
            if (t.truckObject.truckName == truckdata.truckObject.truckName)
            {
                newTruck = t;
            }
        }

        // Only mods flagged cantBeUnEquip are attached, already in use. Patterns get their own
        // copy of the base colours, so later recolouring does not change the ModificationsObject's
        // list.
        foreach (ModificationsTypeObject mt in selectedTruck.modifications)
        {
            foreach (ModificationsObject m in mt.modifications)
            {
                if (m != null && m.cantBeUnEquip)
                {
                    ModData modData = new ModData();
                    modData.modObject = m;
                    modData.use = true;
                    if (modData.modObject != null && modData.modObject.type.modTypeName == ModificationsTypeObject.modTypeNames.Patterns)
                    {
                        modData.colors = new List<Color>(modData.modObject.baseColors);
                    }

                    newTruck.mods.Add(modData);
                }
            }
        }

        // Skipped when nothing has subscribed.
        if (OnTruckPurchased != null)
        {
            OnTruckPurchased();
        }

        // Re-selecting refreshes the dealer view, which now treats the truck as owned and so
        // unlocked. The profile is then autosaved before returning to the previous panel.
        SelectTruck(selectedTruck);
        Profiles.GetInstance().SaveProfile(GameController.Instance.currentProfile, Profiles.SaveType.AUTOSAVE);

        PanelsManager.Instance.Back();
    }

    void PurchaseFailed()
    {

    }
}
