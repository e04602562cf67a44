/*
 * Fills one row of a job list with a mission's product, destination, distance, times, profit,
 * trailer icon and perk icons. Toggle changes go to whichever of uiJobs or uIAssistantsJobs is
 * assigned. Build must run after mission and jobMode are set, and assistant too for the assistant
 * modes. It reads the current profile's trucks and perks from GameController. In the
 * assistantsPanel and assistantGarage modes, Build also starts a timer in Update that rewrites the
 * delivery time every two seconds.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using Jalnovio;

public class JobsSingleMission : MonoBehaviour
{
	public enum JobMode
	{
		player,
		assistantSelectJob,
		assistantGarage,
		assistantsPanel
	}

	// Mission data
	public MissionDataObject mission;

	// UI elements
	public Text productName;
	public Text destinationName;
	public Text distanceValue;
	public Text expirationTimeLabel;
	public Text expirationTimeValue;
	public Text profitValue;
	public Text extraProfitValue;
	public Animator animator;
	public Toggle toggle;
	public UIJobs uiJobs;
	public UIAssistantsJobs uIAssistantsJobs;
	public JobMode jobMode;
	public AssistantData assistant;
	public Color colorOrange = new Color(0.898f, 0.6117f, 0f);
	public RectTransform typesGrid;
	public RectTransform typeItemPrefab;
	public RectTransform typeItemEmptyPrefab;
	public Text cancelPrice;
	public Image trailerImage;
	[HideInInspector]
	public bool isTutorialOn;
    /// <summary>
    /// Starts above the two-second threshold, so the first Update after Build turns the timer on
    /// refreshes at once.
    /// </summary>
    private float refreshTimer = 3f;
    private int currentTime;
	public GameObject cancelButton;
	public GameObject assistantStatus;
    private bool updateTime;

    void OnEnable()
    {
		GameEvents.OnTimeChanged += TimeChanged;
    }

    void OnDisable()
    {
		GameEvents.OnTimeChanged -= TimeChanged;
    }

    void TimeChanged()
    {
    }

    /// <summary>
    /// Uses unscaled time, so the countdown keeps refreshing while the game's time scale is zero or
    /// slowed.
    /// </summary>
    public void Update(){
        if(updateTime){
        	refreshTimer+=Time.unscaledDeltaTime;
            if (refreshTimer > 2)
            {
                refreshTimer = 0;
                expirationTimeValue.text = AssistantsUpdate.Instance.GetFormattedDeliveryTimeFromNow(mission, GameController.Instance.currentProfile.trucks[mission.truckId]);
				// A negative delivery time means the delivery moment has passed. Cancelling is
				// then hidden and the status shows Finished, and the text is written again on each
				// later refresh.
				if(cancelButton != null && AssistantsUpdate.Instance.GetDeliveryTimeInMinutesFromNow(mission) < 0){
					cancelButton.SetActive(false);
					if(assistantStatus != null){
						assistantStatus.GetComponent<UIText>().text = "Finished";
					}
				}
            }
        }
    }

	// Builds UI elements for mission entry in mission list
	public void Build(bool showAsAccepted = false)
	{
		productName.text = mission.product.productName;
		destinationName.text = mission.destination.city.cityName;

		// Calculate distance
		int distance = mission.distance;

		// A non-zero metric setting means miles: 100 km becomes (int)62.137, which is 62,
		// truncated toward zero.
		if (GameSettings.GetInstance().GetMetrics() != 0)
		{
			// Miles
			distance = (int)(distance / 1.609344f);
		}

		distanceValue.text = distance.ToString() + ' ' + GameSettings.GetInstance().GetUnits();

		// Show prospected earnings for assistant jobs
		if(jobMode == JobMode.assistantSelectJob)
		{
			expirationTimeLabel.text = "Delivery at:";
			// Unlike the two modes below, this uses GetFormattedDeliveryTime rather than the
			// FromNow variant and leaves updateTime off, so the value is never refreshed.
			expirationTimeValue.text = AssistantsUpdate.Instance.GetFormattedDeliveryTime(mission, GameController.Instance.currentProfile.trucks[mission.truckId]);

			profitValue.text = AssistantsUpdate.Instance.GetAssistantProfit(assistant, mission).ToString();
		}
		else if(jobMode == JobMode.assistantsPanel){
			expirationTimeLabel.text = "Delivery at:";
			expirationTimeValue.text = AssistantsUpdate.Instance.GetFormattedDeliveryTimeFromNow(mission, GameController.Instance.currentProfile.trucks[mission.truckId]);

			profitValue.text = AssistantsUpdate.Instance.GetAssistantProfit(assistant, mission).ToString();
			updateTime = true;
		}
		else if(jobMode == JobMode.assistantGarage){
			expirationTimeLabel.text = "Delivery at:";
			expirationTimeValue.text = AssistantsUpdate.Instance.GetFormattedDeliveryTimeFromNow(mission, GameController.Instance.currentProfile.trucks[mission.truckId]);

			profitValue.text = AssistantsUpdate.Instance.GetAssistantProfit(assistant, mission).ToString();
			updateTime = true;
		}
		else{
			// Set expiration time leabel
			if(mission.isAccepted || showAsAccepted == true)
			{
				expirationTimeLabel.text = "Delivery time:";
				expirationTimeValue.text = DashboardTime.ConvertTime(mission.deliveryAt);
			}
			else
			{
				expirationTimeLabel.text = "Mission expires at:";
				expirationTimeValue.text = DashboardTime.ConvertTime(mission.expiresAt);
			}

			// Set mission profit
			profitValue.text = mission.profit.ToString();
		}
		

		// Hidden first so that a row rebuilt without perk bonuses does not keep an earlier bonus.
		// It is shown again below only when the bonus is positive.
		extraProfitValue.gameObject.SetActive(false);

		if(cancelPrice != null){
			// Set cancel mission price
			cancelPrice.text = mission.cancelPenalty.ToString();
		}
		// Get trailer icon

		Sprite trailerSprite = SpritesAtlas.GetInstance().GetSprite("ImagesAtlas/images_atlas", mission.product.trailerIconName);
		// Both lookups run every time. The shared atlas sprite wins, and the per-icon atlas is
		// used only when the first lookup returns null.
		Sprite trailerSprite2 = SpritesAtlas.GetInstance().GetSprite("ImagesAtlas/" + mission.product.trailerIconName ,mission.product.trailerIconName);

		if (trailerSprite != null)
		{
			trailerImage.sprite = trailerSprite;
			trailerImage.GetComponent<RectTransform>().SetSize(trailerSprite.rect.size);
		}
		else if(trailerSprite2 != null)
		{
			trailerImage.sprite = trailerSprite2;
			trailerImage.GetComponent<RectTransform>().SetSize(trailerSprite2.rect.size);
		}
		else{
			Debug.LogError("Brak ikony");
		}

	    // Generate mission types
	    // Destroy old grid elements
	    ProductTypeItem[] oldItems = typesGrid.GetComponentsInChildren<ProductTypeItem>();

	    // Old perk and filler items are removed so that repeated Build calls do not stack icons.
	    // Destroy takes effect at the end of the frame, after the new items have been added.
	    foreach (ProductTypeItem item in oldItems)
	    {
	        Destroy(item.gameObject);
	    }

	    // Destroy old grid elements
	    ProductTypeItemEmpty[] oldItemsEmpty = typesGrid.GetComponentsInChildren<ProductTypeItemEmpty>();

	    foreach (ProductTypeItemEmpty item in oldItemsEmpty)
	    {
	        Destroy(item.gameObject);
	    }

	    // Get each mission types and instantiate a grid element for it
	    int gridItemCount = 0;
	    // Sums the factors of every perk the player holds. For example, 0.15 and 0.10 give 0.25,
	    // which is later shown as +25%.
	    float miscProfitMultiplierValue = 0;
	    bool isDisabled = false;

		// While the tutorial still locks missions, every non-tutorial mission starts disabled, and
		// the perk checks below can only add to that.
		if(!TutorialManager.AreMissionsUnlocked()){
			isDisabled = !mission.isTutorial;
		}

	    foreach (ProductTypeObject type in mission.product.productType)
	    {
	        // Instantiate grid item
	        RectTransform gridItem = InstantiateRectTransformPrefab(typeItemPrefab);

	        // Each product type gets an item and counts toward the three slots even when the type
	        // is null. A null type keeps the prefab's icon and stars.
	        if (type != null)
	        {
	            // Set icon in grid item
	            if(type.iconName == string.Empty){
	                Debug.LogError("Brak ikony");
	            }
	            else
	            {
	                gridItem.GetComponent<ProductTypeItem>().image.sprite = Resources.Load<Sprite>("PerksIcons/" + type.iconName);
	            }

	            // Get perk level
	            int perkLevel = GameController.Instance.currentProfile.GetPerkLevel(type.name);

	            // User doesn't have perk - job is disabled
	            if(perkLevel == 0)
	            {
	                isDisabled = true;
	            }
	            else
	            {
	                // User has perk - add miscProfit to ammount
	                miscProfitMultiplierValue += GameController.Instance.currentProfile.GetPerkFactor(type.name);
	            }	

	            // Paint stars in jerry can
	            for(int i = 0; i < perkLevel; i++)
	            {
	                // The perk level must not exceed levelOfPerk's length, since one star image is
	                // coloured per level.
	                gridItem.GetComponent<ProductTypeItem>().levelOfPerk[i].color = colorOrange; 
	            }
	        }

	        gridItemCount++;
	    }

	    // Compares the raw mission distance, before any miles conversion, so the long-haul perk
	    // applies the same way in either unit setting.
	    if(mission.distance > GameController.Instance.LongHaulPerkDistance){
	        RectTransform gridItem = InstantiateRectTransformPrefab(typeItemPrefab);

	        gridItem.GetComponent<ProductTypeItem>().image.sprite = Resources.Load<Sprite>("PerksIcons/" + "distance_icon");

	        // Get perk level
	        int perkLevel = GameController.Instance.currentProfile.GetPerkLevel("LongHaul");

	        // User doesn't have perk - job is disabled
	        if(perkLevel == 0)
	        {
	            isDisabled = true;
	        }
	        else
	        {
	            // User has perk - add miscProfit to ammount
	            miscProfitMultiplierValue += GameController.Instance.currentProfile.GetPerkFactor("LongHaul");
	        }   

	        // Paint stars in jerry can
	        for(int i = 0; i < perkLevel; i++)
	        {
	            gridItem.GetComponent<ProductTypeItem>().levelOfPerk[i].color = colorOrange; 
	        }

	        gridItemCount++;
	    }

	    // Load empty icons
	    if(isDisabled == false)
	    {
	        // Disabled rows get no fillers. Otherwise the grid is padded to three slots: two perk
	        // items add one empty item, and three or more add none.
	        for(int i = gridItemCount; i<3; i++)
	        {
	            InstantiateRectTransformPrefab(typeItemEmptyPrefab);
	        }
	    }
	    
	    // Show profit increase 
	    if(miscProfitMultiplierValue > 0)
	    {
	        extraProfitValue.gameObject.SetActive(true);

	        extraProfitValue.text = '+'+(miscProfitMultiplierValue*100).ToString() + '%';
	    }

	    // lock this jobs if user doesn't have perks
	    if(isDisabled == true)
	    {
	        LockJob();
	    }
	}

	/// <summary>
	/// SetParent keeps the world position by default, so scale and local position are reset
	/// afterwards to seat the item in the grid.
	/// </summary>
	public RectTransform InstantiateRectTransformPrefab(RectTransform prefab){
	    RectTransform gridItem = Instantiate(prefab);
	    gridItem.SetParent(typesGrid);
	    gridItem.GetComponent<RectTransform>().localScale = Vector3.one;
	    gridItem.GetComponent<RectTransform>().localPosition = Vector3.zero;

	    return gridItem;
	}

	/// <summary>
	/// The assigned list is cleared on every toggle change, on or off. uiJobs takes precedence when
	/// both lists are set.
	/// </summary>
	public void MissionStateChanged()
	{
		animator.SetBool("IsActive", toggle.isOn);

		if(uiJobs != null)
		{
			uiJobs.ClearCurrentJob();
		}
		else if(uIAssistantsJobs != null)
		{
			uIAssistantsJobs.ClearCurrentJob();
		}

		if(toggle.isOn)
		{
			// Started by name, so the coroutine method must stay named PreviewJob.
			StartCoroutine("PreviewJob");	
		}
	}

	public void LockJob()
	{
		if(animator != null)
		{
			animator.SetBool("IsDisabled", true);
		}
	}

	private IEnumerator PreviewJob()
	{
		// The 0.1-second real-time wait puts the preview after any clear made in the same frame,
		// and the wait still ends when the time scale is zero.
		yield return new WaitForSecondsRealtime(0.1f);

		if(uiJobs != null)
		{
			uiJobs.PreviewJob(mission);
		}
		else if(uIAssistantsJobs != null)
		{
			uIAssistantsJobs.PreviewJob(mission);
		}
	}
}
