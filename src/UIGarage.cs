/*
 * Runs the garage screen, listing the trucks the current profile owns and letting the player
 * preview one and take it into a game. Both Open and Resume rebuild the list through ShowPanel.
 * ShowPanel removes the in-scene truck, creates one GarageSingleTruck per owned truck, switches on
 * the selected one and scrolls to it. SelectTruck spawns the preview with its equipped mods
 * through the workshop, fills the stat texts and records the truck's index as the profile's
 * current truck. When the truck is unavailable, it binds the assistant job using that truck to the
 * cancel dialog and hides the job and customise buttons. SetSelectedTruck confirms the choice and
 * opens the PreGame scene, unless an accepted mission on another truck must be cancelled first.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Jalnovio;

public class UIGarage : AnimatedPanel
{
    public delegate void TruckChangedAction();
    public static event TruckChangedAction OnTruckChanged;

    public delegate void TruckPurchasedAction();
    public static event TruckPurchasedAction OnTruckPurchased;

    [Header("Trucks list")]
    public RectTransform trucksListContainer;
    public RectTransform truckItemPrefab;
    public UnityEngine.UI.ScrollRect scroll;

    [Header("Other")]
    public UIWorkshop workshop;
    public UIDealer dealer;
    public GameObject truckModel;
    /// <summary>
    /// Compared by reference against the profile's truck list, so it has to be one of those
    /// TruckData instances to be found.
    /// </summary>
    TruckData selectedTruck;
    public CancelMission cancelMission;
    public CancelAssistantMission cancelAssistantMission;  
    public GameObject selectJobButton;
    public GameObject customizeButton;

    /// <summary>
    /// Handed to GameController when SetSelectedTruck moves on to PreGame.
    /// </summary>
    public ModData selectedPatternData;


    [Header("Prametrs")]
    public Text maxSpeed;
    public Text maxFuel;
    public Text engine;
    public Text gears;
    public Text mass;
    public Text durability;
    public Text actualFuel;
    public Text actualDurability;

    public List<Text> modTexts = new List<Text>();

    public TruckData selectedTruckInGarage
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

    public override void Open(Dictionary<string, object> panelParams = null)
    {
        ShowPanel(true);
        base.Open(panelParams);
    }

    public override void Resume()
    {
        ShowPanel(true);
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

		// DestroyImmediate removes the driven truck at once, before the list and preview are
		// rebuilt in this same call.
		if (GameController.Instance.currentTruck != null && GameController.Instance.currentTruck.gameObject != null) {
			DestroyImmediate (GameController.Instance.currentTruck.gameObject);
		}

        gameObject.SetActive(true);

        int currentIndex = 0;

        // The argument is overwritten here, so every Open and Resume rebuilds the list.
        refreshTruck = true;
        
        if (refreshTruck)
        {

            // A selected truck with maxSpeed 0 is treated as no selection, and the panel keeps its
            // previous one.
            if (GameController.Instance.selectedTruck.maxSpeed != 0)
            {
                selectedTruck = GameController.Instance.selectedTruck;
            }

            //Delete all trucks from truck list
            for (int i = trucksListContainer.childCount - 1; i >= 0; i--)
            {
                Destroy(trucksListContainer.GetChild(i).gameObject);
            }
            
            //Create all trucktes in trucks list
            int j = 0;
			int count = 0;
			bool isSelected = false;
            List<GarageSingleTruck> handles = new List<GarageSingleTruck>();
            foreach (TruckData truck in GameController.Instance.currentProfile.trucks )
            {
                RectTransform truckItem = Instantiate(truckItemPrefab);
                truckItem.SetParent(trucksListContainer);
                truckItem.GetComponent<RectTransform>().localScale = Vector3.one;
                truckItem.GetComponent<RectTransform>().localPosition = Vector3.zero;
                GarageSingleTruck gt = truckItem.GetComponent<GarageSingleTruck>();
                handles.Add(gt);
                gt.truck = truck;
                gt.garage = this;
                gt.image.sprite = truck.image;
                gt.id = j++;
                gt.Build();
                gt.toggle.group = trucksListContainer.GetComponent<ToggleGroup>();

                // The item matching the previous selection is switched on. With no selection, the
                // first owned truck is switched on instead.
                if (selectedTruck != null)
                {
                    if (truck == selectedTruck)
                    {
                        gt.toggle.isOn = true;
                        currentIndex = count;
                        isSelected = true;
                    }
                }
                else if(truck == GameController.Instance.currentProfile.trucks[0])
                {
                    gt.toggle.isOn = true;
                    currentIndex = count;
					isSelected = true;
                }


                count++;
            }
			// Falls back to the first item when the remembered selection is no longer in the
			// profile's list.
			if (!isSelected && handles.Count > 0)
			{
				handles [0].toggle.isOn = true;
				currentIndex = 0;
			}

            TutorialManager.ShowTutorialPopup("truckchoice");

            int trucksCount = GameController.Instance.currentProfile.trucks.Count;
            // Higher values scroll nearer the top. With 5 trucks and the selection at index 1, the
            // position is (5 - 1) / 5 = 0.8; index 0 gives 1.0.
            scroll.verticalNormalizedPosition = ((float) trucksCount - currentIndex) / trucksCount;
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
    /// Both panels' preview models are removed before the garage's own model is loaded from
    /// TrucksModels.
    /// </summary>
    public void SelectTruck(TruckData truck)
    {
        //Delete truck model in right panel
        if (truckModel != null) Destroy(truckModel);
        if (dealer.truckModel != null) Destroy(dealer.truckModel);

        GameController.Instance.selectedTruck = truck;
        //Show truck model in right panel
        truckModel = Instantiate(Resources.Load("TrucksModels/" + truck.truckObject.modelName), Vector3.zero, Quaternion.identity) as GameObject;

        selectedTruck = truck;

        truckModel.transform.rotation = Quaternion.AngleAxis(237, Vector3.up);

        // The workshop's pattern is cleared, then the equipped mods are shown, then the truck is
        // repainted, so stale paint from the previous truck is not carried over.
        workshop.SetPatternAndColors(null,null);
        AddModsToTruck(selectedTruck);
        workshop.RepaintTruck();

        Camera.main.GetComponent<EVP.VehicleCameraController>().target = truckModel.transform.Find("CameraPoint").transform;

		maxSpeed.text = selectedTruck.maxSpeed.ToString() + " km/h";
		maxFuel.text = selectedTruck.maxFuel.ToString() + " l";
		engine.text = selectedTruck.engine.ToString() + " HP";
		gears.text = selectedTruck.gears.ToString() + " ";
        double setMass = System.Math.Round(selectedTruck.mass * 0.001f, 2);
		mass.text = setMass.ToString() + " T";
		durability.text = selectedTruck.durability.ToString() + " %";
		int truckId = 0;
		Profile currentProfile = GameController.Instance.currentProfile;

		// Stores the selected truck's index as the profile's current truck. The same index is used
		// below to find assistant jobs.
		for( int i = 0; i < currentProfile.trucks.Count; i++)
		{
			if (selectedTruck == currentProfile.trucks[i])
			{
				currentProfile.profileData.currentTruck = i;
				truckId = i;
			}
		}
		// Fuel is shown as a percentage from GetCurrentFuel, and the durability label shows the
		// damage value.
		actualFuel.text = selectedTruck.GetCurrentFuel().ToString() + " %";
		actualDurability.text = selectedTruck.damage.ToString() + " %";

        // For an unavailable truck, each assistant whose job uses this truck index is counted, and
        // the last one found is bound to the cancel dialog.
        if(!truck.isAvailable)
        {
            var truckAssistants = 0;
            foreach(AssistantData data in Jalnovio.Singleton<GameController>.Instance.currentProfile.assistants)
            {
                if(data.job != null && data.job.truckId == truckId)
                {
                    ++truckAssistants;
            if (data == null)
            {
                Debug.LogError("assistant = null!");
            }
            if (data.job == null)
            {
                Debug.LogError("assistant job = null!");
            }
                    cancelAssistantMission.assistant = data;
                    cancelAssistantMission.mission.mission = data.job;
                }
            }

            if(truckAssistants > 1)
            {
                Debug.LogError("Multiple truck: " + truckAssistants);
            }

            // Turning the dialog off and on again re-runs its enable logic with the newly bound
            // assistant, even if it was already active.
            cancelAssistantMission.gameObject.SetActive(false);
            cancelAssistantMission.gameObject.SetActive(true);
            HideButtons(true);
        }
        else
        {
            cancelAssistantMission.gameObject.SetActive(false);
            HideButtons(false);
        }
    }

    /// <summary>
    /// If an accepted mission with a trailer belongs to a different truck, only the cancel dialog
    /// is shown. Otherwise a non-accepted job on another truck is cancelled, this truck becomes
    /// current, OnTruckChanged fires and the PreGame scene opens.
    /// </summary>
    public void SetSelectedTruck()
    {
        Profile p = GameController.Instance.currentProfile;
        for (int i = 0; i < p.trucks.Count; i++)
        {
            TruckData t = p.trucks[i];
            if (t == selectedTruck)
            {
                if (p.currentMission != null && p.currentMission.trailer != null && p.currentMission.isAccepted && p.currentMission.truckId != i)
                {
                    cancelMission.gameObject.SetActive(true);
                }
                else
                {
                    if (p.currentMission != null && p.currentMission.trailer != null && p.currentMission.truckId != i)
                    {
                        GameEvents.Instance.CancelJob(false);
                    }
                    p.profileData.currentTruck = i;
                    if (OnTruckChanged != null)
                    {
                        OnTruckChanged();
                    }

					GameController.Instance.selectedPatternData = selectedPatternData;
					PanelsManager.Instance.OpenScene("PreGame");
                }
            }
        }
    }

    public void Recolour(Renderer rend, List<Color> colorsChannels)
    {
    }


    /// <summary>
    /// Every ModData marked use is shown on the preview through the workshop.
    /// </summary>
    public void AddModsToTruck(TruckData truck, bool inGame = false)
    {
        TruckData t = truck;
        
        foreach (ModData d in truck.mods)
        {
            if (d.use == true && t.truckObject == truck.truckObject)
            {
                workshop.ShowMod(d.modObject, false);
            }
        }
    }

    /// <summary>
    /// Passing true turns off both the job and customise buttons; false turns both on.
    /// </summary>
    public void HideButtons(bool hide)
    {
        selectJobButton.SetActive(!hide);
        customizeButton.SetActive(!hide);
    }
}
