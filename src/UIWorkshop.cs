/*
 * Runs a workshop panel for the truck selected in the garage. It rebuilds scrollable lists of
 * modification types and modifications, previews a chosen modification on the 3D truck model, and
 * buys, equips or unequips it. Picking a list item goes through SelectItem into SetSelectedMod,
 * which clones the modification, places its model with ShowMod, applies the pattern material
 * through SetPatternAndColors and RepaintTruck, and sets the action button with SetButton.
 * Ownership and use state live in the selected truck's ModData list and in flags on
 * ModificationsObject. ModifeVehicle recomputes stats from those flags, and DisplayTruckData
 * prints them to this panel and to the garage's panel.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;


public class UIWorkshop : AnimatedPanel
{
	public UIGarage garage;

	public ColorPicker picker;
	public enum modType
	{
		patterns
	};

	public RectTransform modificationsTypeContainer;
	public RectTransform modificationsContainer;
	public RectTransform modificationsTypeItemPrefab;
	public RectTransform modificationsItemPrefab;
	public RectTransform modificationsColorTypePrefab;

	private ModificationsTypeObject selectedModType;
	/// <summary>
	/// The clone made by SetSelectedMod, which is the same object stored as the profile's tmpMod;
	/// the buy, equip and purchase-success paths all read it.
	/// </summary>
	public ModificationsObject selectedMod;
	public RectTransform paintingPanel;
	/// <summary>
	/// The last colour reported by the picker, held as a preview until Paint writes it into the
	/// pattern's colour list.
	/// </summary>
	private Color colorToPaint;

	//----------Delegates----------------
	public delegate void ModPurchasedAction();
	/// <summary>
	/// Static, so every subscriber shares it across instances; it is raised only after a successful
	/// purchase, and this panel listens with Refresh while enabled.
	/// </summary>
	public static event ModPurchasedAction OnModPurchased;
	public delegate void ModChangedAction();
	public static event ModChangedAction OnModChanged;
	public delegate void ModEquipAction();
	/// <summary>
	/// Raised by Equip and by Paint, so listeners hear both of equipment changes and of committed
	/// colour edits.
	/// </summary>
	public static event ModEquipAction OnModEquip;

	//-------------------------------------------
	[Header("Buttons")]
	public Button modify;
	public Button unlock;

	[Header("Modify Button")]
	public Text modifyText;
	public Text modifyPrice;
	public GameObject coinImage;
	public GameObject goldImage;
	public GameObject modifySpace;
	[Header("Unlock Button")]
	public Text unlockLevelText;
	public Text unlockPriceText;

	//----------------------------------------
	[Header("Prametrs")]
	public Text maxSpeed;
	public Text maxFuel;
	public Text engine;
	public Text gears;
	public Text mass;
	public Text durability;
	public Text actualFuel;
	public Text actualDurability;
	//----------------------------------------
	public Material materialTmp;
	/// <summary>
	/// Index into the selected pattern's colour list; SetSelectedMod takes it from mod.level for
	/// colour and colour-channel mods, so that field serves as the channel number for them.
	/// </summary>
	private int chosenChannel;
	/// <summary>
	/// Written into the material's _Color when PulsateMod switches a renderer to a pulsating
	/// shader.
	/// </summary>
	public Color32 tintColor = new Color32(0x17, 0xDB, 0x59, 0xff);

	//----------------------------------------
	void OnEnable()
	{
		// Both subscriptions are undone in OnDisable; without that, the static event would keep
		// calling a disabled or destroyed panel.
		OnModPurchased += Refresh;

		picker.onValueChanged.AddListener(ColorSliderUsed);

	}

	void OnDisable()
	{
		OnModPurchased -= Refresh;
		picker.onValueChanged.RemoveListener(ColorSliderUsed);
	}

	/// <summary>
	/// Rebuilds the lists before the base class opens the panel, so the opening animation shows
	/// current content.
	/// </summary>
	public override void Open(Dictionary<string, System.Object> panelParams = null)
	{
		ShowPanel();
		base.Open(panelParams);
		MGAnalytics.getInstance().Firebase_LogViewList("Workshop");
	}

	/// <summary>
	/// Resuming rebuilds like Open but passes no parameters and logs no analytics view.
	/// </summary>
	public override void Resume()
	{
		ShowPanel();
		base.Open(null);
	}

	/// <summary>
	/// Pausing does the same work as closing, including the profile autosave in HidePanel.
	/// </summary>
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

	//--------Scrollable Panel is opening--------
	void ShowPanel()
	{
		// Activates the panel, clears both lists and rebuilds the type list from the selected
		// truck's truckObject.modifications.
		this.gameObject.SetActive(true);
		// Children are destroyed from the last index down to zero, so indices stay valid during
		// the walk.
		int cnt = modificationsTypeContainer.childCount - 1;


		for (int i = cnt; i >= 0; i--)
		{
			Destroy(modificationsTypeContainer.GetChild(i).gameObject);
		}

		cnt = modificationsContainer.childCount - 1;
		for (int i = cnt; i >= 0;i--)
			{
				Destroy(modificationsContainer.GetChild(i).gameObject);
			}


		TutorialManager.ShowTutorialPopup("garagepart");
		TruckData truck = garage.selectedTruckInGarage;


		//-----------BUILD EVERY PANEL--------------
		foreach (ModificationsTypeObject modTypeTmp in truck.truckObject.modifications)
		{
			RectTransform item = Instantiate(modificationsTypeItemPrefab);
			item.SetParent(modificationsTypeContainer);
			item.GetComponent<RectTransform>().localScale = Vector3.one;
			item.GetComponent<RectTransform>().localPosition = Vector3.zero;

			WorkshopSingleItemType typeItem = item.GetComponent<WorkshopSingleItemType>();
			typeItem.modType = modTypeTmp;
			typeItem.workshop = this;
			typeItem.Build();
			typeItem.toggle.group = modificationsTypeContainer.GetComponent<ToggleGroup>();
			// Only the entry whose modTypeName matches the first type in the list starts toggled
			// on; the ToggleGroup then keeps one type selected at a time.
			if (truck.truckObject.modifications[0].modTypeName == modTypeTmp.modTypeName)
			{
				typeItem.toggle.isOn = true;
			}

			DisplayTruckData();
		}

		// Plays the close state on layer 1 at normalized time 1, so the painting panel starts
		// fully closed rather than animating shut.
		animator.SetBool("PaintingPanel", false);
		animator.Play("PaintingClose", 1, 1.0f);
	}

	//--------Preview closed--------
	public void HidePainting()
	{
		// Closes the colour panel and repaints from the stored pattern colours, which drops any
		// picker preview not yet committed with Paint.
		animator.SetBool("PaintingPanel", false);
		RepaintTruck();

	}

	/// <summary>
	/// Sets garage.selectedPatternData and materialTmp. With no mod, it finds the truck's equipped
	/// pattern; with a mod, it uses the given data or builds a temporary record.
	/// </summary>
	public void SetPatternAndColors(ModificationsObject mod = null, ModData data = null)
	{
		if (mod == null)
		{
			foreach (ModData modOn in garage.selectedTruckInGarage.mods)
			{
				// The loop does not stop at the first match, so if several in-use pattern mods
				// exist, the last one in the list wins.
				if ((modOn.modObject != null) && modOn.use && modOn.modObject.type.modTypeName == ModificationsTypeObject.modTypeNames.Patterns)
				{
					garage.selectedPatternData = modOn;
					if (garage.selectedPatternData.colors.Count == 0)
					{
						// A copy of the base colours, so later channel edits do not alter the
						// modification's own list.
						garage.selectedPatternData.colors = new List<Color>(modOn.modObject.baseColors);
					}
					materialTmp = Resources.Load("TruckMaterials/" + garage.selectedPatternData.modObject.material) as Material;

				}
			}
		}
		else
		{
			if (data != null && data.modObject != null)
			{
				garage.selectedPatternData = data;
			}
			else
			{
				// Unlike the branch above, this temporary record shares mod.baseColors instead of
				// copying it. Paint writes into that same list while this record is selected.
				ModData tmpData = new ModData();
				tmpData.modObject = mod;
				tmpData.colors = mod.baseColors;

				garage.selectedPatternData = tmpData;
			}
			materialTmp = Resources.Load("TruckMaterials/" + garage.selectedPatternData.modObject.material) as Material;
		}
	}

	/// <summary>
	/// Builds the colour channel list and applies it to tagged body parts and modification prefabs.
	/// With previewIndex -1 it uses the stored pattern colours; otherwise it swaps in one preview
	/// colour without changing stored data.
	/// </summary>
	public void RepaintTruck(int previewIndex = -1, Color previewColor = new Color())
	{
		List<Color> channels = new List<Color>();
		if (previewIndex == -1)
		{
			// The stored list itself is used, not a copy; with no pattern selected, the list stays
			// empty.
			channels = garage.selectedPatternData != null ? garage.selectedPatternData.colors : channels;
		}
		else
		{
			// The preview branch requires selectedPatternData to be non-null. For example, stored
			// colours [A,B,C] with previewIndex 1 give [A,preview,C].
			for (int i = 0; i < garage.selectedPatternData.colors.Count; i++)
			{
				if (i == previewIndex)
				{
					channels.Add(previewColor);
				}
				else
				{
					channels.Add(garage.selectedPatternData.colors[i]);
				}
			}
		}


		ModelMaterialTag[] bodyColoredParts = garage.truckModel.GetComponentsInChildren<ModelMaterialTag>();
		// Body parts are only re-materialed when a pattern with a modObject is selected; otherwise
		// they keep their current material.
		if (garage.selectedPatternData != null && garage.selectedPatternData.modObject != null)
		{
			Material matTmp = Resources.Load("TruckMaterials/" + garage.selectedPatternData.modObject.material) as Material;
			foreach (ModelMaterialTag part in bodyColoredParts)
			{
				part.gameObject.GetComponent<MeshRenderer>().material = matTmp;
				SetColors(part.gameObject.GetComponent<MeshRenderer>(), channels);
			}
		}

		// Every renderer under every ModificationPrefab gets the same channels whenever any of the
		// truck's mods has needModels set.
		ModificationPrefab[] modificationPrefabs = garage.truckModel.GetComponentsInChildren<ModificationPrefab>();
		foreach (ModData modtmp in garage.selectedTruckInGarage.mods)
		{
			if (modtmp.modObject.needModels)
			{
				foreach (ModificationPrefab modPrefab in modificationPrefabs)
				{
					MeshRenderer[] renderers = modPrefab.GetComponentsInChildren<MeshRenderer>();
					foreach (MeshRenderer meshR in renderers)
					{

						SetColors(meshR, channels);
					}
				}
			}
		}
	}

	/// <summary>
	/// Writes channel colours into a MaterialPropertyBlock as _Color0, _Color1 and so on. This
	/// leaves the shared material untouched and fills up to three channels when fewer are given.
	/// </summary>
	public void SetColors(Renderer rend, List<Color> colorsChannels)
	{
		var propBlock = new MaterialPropertyBlock();
		if (rend != null)
		{

			rend.GetPropertyBlock(propBlock);
			int j = 0;
			foreach (Color c in colorsChannels)
			{
				propBlock.SetColor(("_Color" + j++), c);
			}
			// Pads short lists. One colour X fills _Color0 to _Color2 with X; two colours [X,Y]
			// give _Color0=X, _Color1=Y, _Color2=Y; three or more are written as given.
			if (colorsChannels.Count == 1)
			{
				propBlock.SetColor(("_Color" + j++), colorsChannels[0]);
				propBlock.SetColor(("_Color" + j++), colorsChannels[0]);
			}

			if (colorsChannels.Count == 2)
			{
				propBlock.SetColor(("_Color" + j++), colorsChannels[1]);
			}

			rend.SetPropertyBlock(propBlock);
		}
	}

	//-------Switching type of modification-----------
	public void SelectModType(ModificationsTypeObject modType)
	{

		// Hides both action buttons until an item is selected, clears the item list, removes
		// unequipped previews, then fills the list with the type's modifications.
		modify.gameObject.SetActive(false);
		unlock.gameObject.SetActive(false);

		bool colorUnlocked = false;

		int cnt = modificationsContainer.childCount - 1;
		for (int i = cnt; i >= 0; i--)
		{

			Destroy(modificationsContainer.GetChild(i).gameObject);
		}

		UnShowMod();

		//--------BUILD EVERY TYPE PANEL------------
		int pattColorCounter = 0;
		foreach (ModificationsObject modTmp in modType.modifications)
		{
			if (!colorUnlocked)
			{

				// Paint entries are limited to the number of channels in the selected pattern.
				// With a two-colour pattern, only the first two Paint entries are shown and the
				// rest are skipped.
				if (modTmp != null && modTmp.type.modTypeName == ModificationsTypeObject.modTypeNames.Paint)
				{
					if (pattColorCounter >= garage.selectedPatternData.colors.Count)
					{
						continue;
					}
					else
					{
						pattColorCounter++;
					}
				}

				RectTransform item = Instantiate(modificationsItemPrefab);
				item.SetParent(modificationsContainer);
				item.GetComponent<RectTransform>().localScale = Vector3.one;
				item.GetComponent<RectTransform>().localPosition = Vector3.zero;

				WorkshopSingleItem modItem = item.GetComponent<WorkshopSingleItem>();
				modItem.mod = modTmp;
				modItem.workshop = this;

				modItem.Build();
				modItem.toggle.group = modificationsContainer.GetComponent<ToggleGroup>();
				// An item starts toggled on only if its record is in use and it is not a colour
				// entry, so colour entries never appear preselected.
				if (modItem.modData.use && !modItem.modData.modObject.isColor)
				{
					modItem.toggle.isOn = true;
				}
				else
				{
					modItem.toggle.isOn = false;
				}
			}

			animator.SetBool("PaintingPanel", false);
			DisplayTruckData();
		}
		MGAnalytics.getInstance().Firebase_LogViewList("Mod_" + modType.typeName);
	}

	//----------BUTTONS------------
	public void BuySelectedMod()
	{
		// Does nothing when the player's level is below the modification's level; otherwise pays
		// from the profile's coin balance, passed by reference.
		if (GameController.Instance.currentProfile.GetPlayerLevel() < selectedMod.level)
		{
			return;
		}

		MGPaymentSystem.GetInstance().BuyItem((Inapp)selectedMod, this.gameObject, 
		                                      ref GameController.Instance.currentProfile.profileData.coins, 
		                                      MGAnalytics.EarnSpendType.Coins.ToString());
	}


	//--------Purchase Success!--------
	void PurchaseSuccessful()
	{

		// Colour and colour-channel mods get no ModData of their own. Other mods are wrapped in a
		// new record, flagged unlocked and added to the truck, then reselected so the preview and
		// button reflect ownership.
		if (!selectedMod.isColor && !selectedMod.isColorChannel  )
		{
			ModData modTmp = new ModData();
			modTmp.modObject = selectedMod;
			modTmp.modObject.unlocked = true;
			modTmp.modObject.isUnlocked = true;
			modTmp.modObject.unLock = true;
			selectedMod = modTmp.modObject;
			garage.selectedTruckInGarage.mods.Add(modTmp);

		}

		SetSelectedMod();
		SelectItem(selectedMod);

		if (OnModPurchased != null)
		{
			OnModPurchased();
		}

		// Gives any pattern record with an empty colour list its base colours before the item and
		// button are refreshed; the profile is then autosaved.
		SetBasicColors();
		ItemChange(GameController.Instance.currentProfile.tmpMod);
		SetButton(GameController.Instance.currentProfile.tmpMod);

		Profiles.GetInstance().SaveProfile(GameController.Instance.currentProfile, Profiles.SaveType.AUTOSAVE);
		

	}


	void PurchaseFailed()
	{

	}

	//------Selectin item in modifications scroll within type-------
	public void SelectItem(ModificationsObject mod, ModData data = null)
	{
		SetSelectedMod(mod, data);
	}

	//------Vehicle Modification Values------
	public void DisplayTruckData()
	{
		// Writes the truck's current stats to this panel and to the garage's panel; the garage
		// shows gears as "Level N".
		TruckData truck = garage.selectedTruckInGarage;

		maxSpeed.text = truck.maxSpeed.ToString() + " km/h";
		maxFuel.text = truck.maxFuel.ToString() + " l";
		engine.text = truck.engine.ToString() + " HP";
		gears.text = truck.gears.ToString() + " ";
		// Mass is converted to tonnes and rounded to two places, so a mass of 8000 shows as "8 T".
		double mass1 = System.Math.Round((truck.mass * 0.001f),2);
		mass.text = mass1.ToString() + " T";
		durability.text = truck.durability.ToString() + " %";

		//Car panel texts:
		garage.maxSpeed.text = truck.maxSpeed.ToString() + " km/h";
		garage.maxFuel.text = truck.maxFuel.ToString() + " l";
		garage.engine.text = truck.engine.ToString() + " HP";
		garage.gears.text = "Level " + truck.gears.ToString() + " ";
		garage.mass.text = mass1.ToString() + " T";
		garage.durability.text = truck.durability.ToString() + " %";
	}

	//-----Selecting mod in type-----
	public void SetSelectedMod()
	{
	}


	/// <summary>
	/// Works on the clone returned by Clone, so preview state stays off the list's object. Stores
	/// it as tmpMod and selectedMod, then previews the model, material or colour channel as the
	/// mod's flags require.
	/// </summary>
	public void SetSelectedMod(ModificationsObject mod, ModData data)
	{
		ModificationsObject cloneMod = new ModificationsObject();
		cloneMod = mod.Clone() as ModificationsObject;
		mod = cloneMod;
		GameController.Instance.currentProfile.tmpMod = mod;
		selectedMod = mod;
		// Existing extras for this type are destroyed first, so ShowMod can place the new model
		// into an empty slot.
		UnShowMod(mod);

		if (mod.needModels)
		{
			ShowMod(mod, true);
		}

		if (mod.needMaterial)
		{
			SetPatternAndColors(mod, data);
			RepaintTruck();
		}

		if (mod.isColorChannel)
		{
			chosenChannel = mod.level;
		}

		if (mod.isColor)
		{

			animator.SetBool("PaintingPanel", true);
			chosenChannel = mod.level;
		}



		DisplayTruckData();
		ModData modData = null;
		ModificationsTypeObject type = mod.type;
		TruckData truck = garage.selectedTruckInGarage;
		// Finds the in-use mod of the same type to compare against; when none exists, no
		// difference is appended.
		foreach (ModData modTmp in truck.mods)
		{
			if (modTmp.modObject.type == type && modTmp.use)
			{
				modData = modTmp;
				break;
			}
		}

		if (modData != null)
		{

			// Appends the stat difference to the text chosen by thingToMod. With an equipped value
			// of 10, a candidate of 25 appends " +15"; a candidate of 5 appends "-5" in the other
			// colour.
			if (modData.modObject.valueToMod < mod.valueToMod)
			{
				garage.modTexts[(int)mod.thingToMod].text = garage.modTexts[(int)mod.thingToMod].text
				+ " <color=#E59C00FF><b> +" + (mod.valueToMod - modData.modObject.valueToMod) + "</b></color>";
			}
			else if (modData.modObject.valueToMod > mod.valueToMod)
			{
				garage.modTexts[(int)mod.thingToMod].text = garage.modTexts[(int)mod.thingToMod].text
				+ " <color=#FF0000><b> " + (mod.valueToMod - modData.modObject.valueToMod) + "</b></color>";
			}
		}

		SetButton(mod);


		MGAnalytics.getInstance().Firebase_LogViewItem(mod.name, mod.modificationName, "Mod_" + mod.trukNo, mod.coinPrice);
	}

	//----------Show Modification Pattern----------
	public void ShowPattern(ModificationsObject mod, ModData data)
	{
		// Applies a pattern's material and colours through garage.Recolour without changing
		// selectedPatternData. Only the first MeshRenderer of each modification prefab is
		// recoloured.
		if (mod != null)
		{
			ModelMaterialTag[] bodyColoredParts = garage.truckModel.GetComponentsInChildren<ModelMaterialTag>();
			List<Color> channels = new List<Color>();

			if (data != null && data.modObject != null)
			{
				channels = data.colors;
			}
			else
			{
				channels = mod.baseColors;
			}

			Material matTmp = Resources.Load("TruckMaterials/" + mod.material) as Material;
			foreach (ModelMaterialTag part in bodyColoredParts)
			{
				part.gameObject.GetComponent<MeshRenderer>().material = matTmp;
				garage.Recolour(part.gameObject.GetComponent<MeshRenderer>(), channels);
			}

			ModificationPrefab[] modificationPrefabs = garage.truckModel.GetComponentsInChildren<ModificationPrefab>();
			foreach (ModificationPrefab modPrefab in modificationPrefabs)
			{
				MeshRenderer rend = modPrefab.GetComponentInChildren<MeshRenderer>();
				if (rend != null)
				{
					garage.Recolour(rend, channels);
				}
			}
		}
	}



	public void ColorSliderUsed(Color color)
	{
		// Previews the picked colour on the chosen channel only; nothing is stored until Paint
		// runs.
		colorToPaint = color;
		RepaintTruck(chosenChannel, color);
	}




	public void CheckNewColors(Renderer rend, List<Color> colorsChannels, Color newColor)
	{
		// Overrides a single channel on one renderer and records the colour as the one to paint.
		var propBlock = new MaterialPropertyBlock();

		rend.GetPropertyBlock(propBlock);

		propBlock.SetColor(("_Color" + chosenChannel), newColor);
		colorToPaint = newColor;
		rend.SetPropertyBlock(propBlock);

	}


	public void Paint()
	{
		// Commits the previewed colour; chosenChannel must be a valid index into the pattern's
		// colour list or the assignment throws.
		garage.selectedPatternData.colors[chosenChannel] = colorToPaint;
		if (OnModEquip != null)
		{
			OnModEquip();
		}
	}



	//-------Unshow truck Modifications-------
	//IN PREVIEW 
	public void UnShowMod()
	{
		// Destroys preview prefabs whose mod is not in use, then asks the garage to re-add the
		// truck's mods to the model.
		ModificationPrefab[] modificationPrefabs = garage.truckModel.GetComponentsInChildren<ModificationPrefab>();
		foreach (ModificationPrefab modPrefab in modificationPrefabs)
		{
			if (!modPrefab.mod.use)
			{
				Destroy(modPrefab.gameObject);
			}
		}

		garage.AddModsToTruck(garage.selectedTruckInGarage, true);
	}


	//IN PREVIEW
	public void UnShowMod(ModificationsObject mod)
	{
		// Removes every mesh object under the extras slot whose name equals the modification
		// type's typeName.
		ModelExtras[] modExtras = garage.truckModel.GetComponentsInChildren<ModelExtras>();

		foreach (ModelExtras modEx in modExtras)
		{
			if (modEx.name == mod.type.typeName)
			{
				MeshRenderer[] renderers = modEx.GetComponentsInChildren<MeshRenderer>();
				{
					foreach (MeshRenderer meshR in renderers)
					{

						Destroy(meshR.gameObject);
					}
				}
			}
		}
	}



	void SetButton(ModificationsObject mod)
	{
		// Chooses among three button states. An owned or colour mod shows Equip, or no button if
		// already in use. A level-locked mod not owned on any truck shows the unlock button with
		// its star price. Anything else shows Buy with the discounted coin price.
		modify.gameObject.SetActive(true);
		unlock.gameObject.SetActive(false);
		//BUY / / EQUIP / UNEQUIP BUTTON
		bool usedTmp = false;
		foreach (ModData modData in garage.selectedTruckInGarage.mods)
		{
			// Ownership is matched by modificationName against the truck's records, not by object
			// identity.
			if (modData.modObject != null && modData.modObject.modificationName == mod.modificationName)
			{
				usedTmp = true;
			}
		}

		if (usedTmp || mod.isColor)
		{
			Debug.Log(HasTruckUsingMod(mod));
			if (!HasTruckUsingMod(mod) )
			{
				modifyText.text = "Equip";

				modifyPrice.text =  string.Empty;
				goldImage.gameObject.SetActive(false);
				coinImage.gameObject.SetActive(false);
				modifySpace.SetActive(false);

			}
			else
			{
				modify.gameObject.SetActive(false);
			}

		}
		else
		{
			if (GameController.Instance.currentProfile.GetPlayerLevel() < mod.level && !IsModeUnlocked(mod))
			{
				modify.gameObject.SetActive(false);
				unlock.gameObject.SetActive(true);
				unlockLevelText.text = "level " + mod.level + " required";
				unlockPriceText.text = mod.starPrice.ToString();
			}
			else
			{
				modifyText.text = "Buy";
				// The discount is floored, so a coinPrice of 999 with a factor of 0.75 shows 749.
				int price = Mathf.FloorToInt(mod.coinPrice * GameController.Instance.currentProfile.GetDiscountFactor());
				modifyPrice.text = price.ToString();
				goldImage.gameObject.SetActive(false);
				coinImage.gameObject.SetActive(true);
				modifySpace.SetActive(true);
			}
		}
	}

	//---------CHECK IF MOD IS UNLOCKED-------
	bool IsModeUnlocked(ModificationsObject mod)
	{
		// True if any truck in the profile holds a record with the same name, so owning a mod on
		// one truck lifts its level lock on the others.
		foreach (TruckData td in GameController.Instance.currentProfile.trucks)
		{
			foreach (ModData modData in td.mods)
			{
				if (modData.modObject.name == mod.name)
				{
					return true;
				}
			}
		}

		return false;
	}

	//-------Hiding mod preview--------
	void HidePanel()
	{
		// Autosaves the profile each time the panel is hidden, whether by Close or Pause.
		Profiles.GetInstance().SaveProfile(GameController.Instance.currentProfile, Profiles.SaveType.AUTOSAVE);
		modify.gameObject.SetActive(false);
	}
	public override void CloseAnimationTrigger()
	{
		base.CloseAnimationTrigger();
		// The panel is only deactivated once the base close animation trigger has run, so the
		// animation can finish.
		this.gameObject.SetActive(false);
	}


	void Refresh()
	{
		Build();
	}

	public void Build()
	{

	}

	//----------------------
	//Modded Equip() stuff
	//----------------------
	public void Equip2(bool b)
	{
		// Sets the use flag on the records whose modificationName matches the profile's tmpMod,
		// then autosaves.
		foreach (ModData modData in garage.selectedTruckInGarage.mods)
		{
			if (modData.modObject != null && GameController.Instance.currentProfile.tmpMod.modificationName == modData.modObject.modificationName)
			{
				modData.modObject.use = b;
				modData.use = b;
			}
		}

		Profiles.GetInstance().SaveProfile(GameController.Instance.currentProfile, Profiles.SaveType.AUTOSAVE);
	}

	public void UnEquip2(ModificationsTypeObject type)
	{
		// Clears use on every record of the given type; this does not save the profile.
		foreach (ModData modData in garage.selectedTruckInGarage.mods)
		{
			if (modData.modObject != null && type.modTypeName == modData.modObject.type.modTypeName)
			{
				modData.modObject.use = false;
				modData.use = false;
			}
		}
	}


	public void SetBasicColors()
	{
		// Fills only pattern records whose colour list is empty, so colours the player has already
		// painted are kept.
		foreach (ModData modData in garage.selectedTruckInGarage.mods)
		{
			if (modData.modObject != null && modData.modObject.type.modTypeName == ModificationsTypeObject.modTypeNames.Patterns && modData.colors.Count == 0)
			{
				for (int i = 0; i < modData.modObject.baseColors.Count; i++)
				{
					modData.colors.Add(modData.modObject.baseColors[i]);
				}
			}

		}
	}

	public void BuyUnlockEquip()
	{
		// Acts as Equip or Unequip for a mod the truck already owns. Otherwise it starts a
		// purchase: with stars at starPrice when level-locked and not owned elsewhere, and with
		// coins at the discounted price otherwise.
		Profile currentProfileTmp = GameController.Instance.currentProfile;

		bool usedTmp = false;
		foreach (ModData modData in garage.selectedTruckInGarage.mods)
		{
			if (modData.modObject != null && modData.modObject.modificationName == selectedMod.modificationName)
			{
				usedTmp = true;
			}
		}

		if (usedTmp)
		{
			if (!currentProfileTmp.tmpMod.use)
			{
				Equip(currentProfileTmp.tmpMod);
				SetButton(currentProfileTmp.tmpMod);
			}
			else
			{
				UnEquip(currentProfileTmp.tmpMod, true);
				SetButton(currentProfileTmp.tmpMod);
			}

			DisplayTruckData();
		}
		else
		{
			if (GameController.Instance.currentProfile.GetPlayerLevel() < GameController.Instance.currentProfile.tmpMod.level && !(IsModeUnlocked(selectedMod)))
			{
				MGPaymentSystem.GetInstance().BuyItem((Inapp)currentProfileTmp.tmpMod, this.gameObject, ref GameController.Instance.currentProfile.profileData.stars,
				                                      currentProfileTmp.tmpMod.starPrice,
				                                      MGAnalytics.EarnSpendType.Crystals.ToString());
			}
			else
			{
				int price = Mathf.FloorToInt(selectedMod.coinPrice * GameController.Instance.currentProfile.GetDiscountFactor());
				MGPaymentSystem.GetInstance().BuyItem((Inapp)selectedMod, this.gameObject,
				                                      ref GameController.Instance.currentProfile.profileData.coins,
				                                      price,
				                                      MGAnalytics.EarnSpendType.Coins.ToString());
			}

		}

		// Repaints right after the request, so the model reflects equip or unequip changes
		// immediately.
		RepaintTruck();
	}

	void ItemChange(ModificationsObject mod)
	{
		// Hides the lock icon and bar on list items that hold the same object reference as the
		// given mod.
		WorkshopSingleItem[] items = modificationsContainer.GetComponentsInChildren<WorkshopSingleItem>();

		foreach (WorkshopSingleItem item in items)
		{
			if (item.mod == mod)
			{
				item.lockIcon.gameObject.SetActive(false);
				item.lockBar.gameObject.SetActive(false);
			}
		}
	}

	public void Equip(ModificationsObject mod, bool firstLoad = false)
	{
		// Clears the whole type first, so at most the matching records of this type end up in use,
		// then recomputes stats, raises OnModEquip and autosaves.
		UnEquip(mod.type);
		foreach (ModData modData in garage.selectedTruckInGarage.mods)
		{
			if (modData.modObject != null && mod.type.modTypeName == modData.modObject.type.modTypeName && mod.modificationName == modData.modObject.modificationName)
			{
				modData.modObject.use = true;
				modData.use = true;
				ModifeVehicle(modData.modObject, true);
			}
		}

		if (OnModEquip != null)
		{
			OnModEquip();
		}

		Profiles.GetInstance().SaveProfile(GameController.Instance.currentProfile, Profiles.SaveType.AUTOSAVE);
	}


	public void UnEquip(ModificationsTypeObject type)
	{
		// Clears use on the type's modification list and on the truck's records of that type.
		foreach (ModificationsObject modObj in type.modifications)
		{
			modObj.use = false;
		}

		UnEquip2(type);
	}

	public void UnEquip(ModificationsObject mod, bool safeFirst = false)
	{
		// After clearing the type, any modification marked cantBeUnEquip is set back to in use,
		// and Equip2(true) re-flags the records matching tmpMod.
		UnEquip(mod.type);
		ModifeVehicle(mod, false);

		foreach (ModificationsObject modObj in mod.type.modifications)
		{
			if (modObj.cantBeUnEquip)
			{
				modObj.use = true;
				ModifeVehicle(mod, false);
				Equip2(true);
			}
		}
		Profiles.GetInstance().SaveProfile(GameController.Instance.currentProfile, Profiles.SaveType.AUTOSAVE);
	}

	public void Test()
	{
		GameController.Instance.InstantiateTruck();
	}

	//-------VEHICLE MODIFICATIONS----------
	public void ModifeVehicle(ModificationsObject mod, bool plusValue)
	{
		// Resets each stat to the truck's base values, then adds valueToMod for every in-use
		// record. For example, base maxSpeed 100 with in-use +10 and +5 speed mods gives 115. Use
		// flags must be set before this runs.
		TruckData truck = garage.selectedTruckInGarage;

		truck.maxSpeed = truck.truckObject.maxSpeed;
		truck.maxFuel = truck.truckObject.maxFuel;
		truck.engine = truck.truckObject.engine;
		truck.gears = truck.truckObject.gears;
		truck.mass = truck.truckObject.mass;
		truck.durability = truck.truckObject.durability;

		foreach (ModData modData in garage.selectedTruckInGarage.mods)
		{
			if (modData.modObject != null && modData.use)
			{
				if (modData.modObject.thingToMod == ModificationsObject.ToMod.maxSpeed)
				{
					truck.maxSpeed = truck.maxSpeed + modData.modObject.valueToMod;
				}
				if (modData.modObject.thingToMod == ModificationsObject.ToMod.maxFuel)
				{
					truck.maxFuel = truck.maxFuel + modData.modObject.valueToMod;
				}
				if (modData.modObject.thingToMod == ModificationsObject.ToMod.engine)
				{
					truck.engine = truck.engine + modData.modObject.valueToMod;
				}
				if (modData.modObject.thingToMod == ModificationsObject.ToMod.gears)
				{
					truck.gears = truck.gears + modData.modObject.valueToMod;
				}
				if (modData.modObject.thingToMod == ModificationsObject.ToMod.mass)
				{
					truck.mass = truck.mass + modData.modObject.valueToMod;
				}
				if (modData.modObject.thingToMod == ModificationsObject.ToMod.durability)
				{
					truck.durability = truck.durability + modData.modObject.valueToMod;
				}
			}
		}
	}




	public void ShowMod(ModificationsObject mod, bool preview = false)
	{
		ModelExtras[] modEx = garage.truckModel.GetComponentsInChildren<ModelExtras>();

		foreach (ModelExtras modExDetail in modEx)
		{
			if (mod != null && modExDetail.name == mod.type.typeName)
			{
				// Loads the model from the resource path ModificationsModels/<trukNo>/<model> and
				// places it into the extras slot named after the mod's typeName.
				GameObject modModel = (GameObject)Instantiate((Resources.Load("ModificationsModels/" + mod.trukNo + "/" + mod.model)));

				//przypadek kół:
				if (modExDetail.wheels)
				{
					for (int j = 0; j < modModel.transform.childCount; j++)
					{
						GameObject modTmp = modModel.transform.GetChild(j).gameObject;

						// Each wheel in the loaded model is matched by name to a child of the
						// slot. That child's Handle is emptied and receives the wheel's mesh
						// object.
						Transform tireSpring = modExDetail.transform.Find(modTmp.name);

						if (tireSpring != null)
						{
							Transform modelHandle = tireSpring.Find("Handle");

							if (modelHandle != null)
							{
								modTmp = modTmp.GetComponentInChildren<MeshRenderer>().gameObject;

								for (int i = 0; i < modelHandle.transform.childCount; i++)
								{
									Destroy(modelHandle.transform.GetChild(i).gameObject);
								}

								modTmp.transform.parent = modelHandle;
								modTmp.transform.localPosition = new Vector3(0, 0, 0f);
								modTmp.transform.localRotation = modTmp.transform.rotation;
								// Destroy is deferred to the end of the frame, so the remaining
								// wheels of the loaded model can still be read in later
								// iterations.
								Destroy(modModel);
								SetSnapshotCameraLayer(modTmp);
							}
						}
					}
				}
				//---------------------------
				else
				{
					// For non-wheel slots, the previous contents are destroyed and the whole model
					// is reset to the slot's local origin and rotation.
					for (int j = 0; j < modExDetail.transform.childCount; j++)
					{
						Destroy(modExDetail.transform.GetChild(j).gameObject);
					}
					modModel.transform.SetParent(modExDetail.transform);
					modModel.transform.localRotation = Quaternion.identity;
					modModel.transform.localPosition = new Vector3(0, 0, 0f);
					SetSnapshotCameraLayer(modModel);
				}

				// The new mesh gets the truck's current pattern material and colours.
				SetPatternAndColors();
				RepaintTruck();
			}
		}
		// Stats are recomputed from the truck's use flags, then shown.
		ModifeVehicle(mod, true);
		DisplayTruckData();
	}

	private void SetSnapshotCameraLayer(GameObject go)
	{
		// Sets the "UICamera" layer on the object and on every object carrying a MeshRenderer
		// beneath it.
		go.layer = LayerMask.NameToLayer("UICamera");
		MeshRenderer[] renderers = go.GetComponentsInChildren<MeshRenderer>();
		foreach (MeshRenderer mr in renderers)
		{
			mr.gameObject.layer = LayerMask.NameToLayer("UICamera");
		}
	}

	//-----------CHECKS IF MOD IS PURCHASED?--------
	public bool HasTruckUsingMod(ModificationsObject mod)
	{
		// True only when the selected truck has an in-use record whose modObject name matches this
		// mod.
		TruckData modList = garage.selectedTruckInGarage;

		for (int i = 0; i < modList.mods.Count; i++)
		{
			if (modList.mods[i].use && mod.name == modList.mods[i].modObject.name)
			{
				return true;
			}
		}
		return false;

	}

	public void PulsateMod(MeshRenderer mr, bool pulsating)
	{
		// Swaps between each normal shader and its pulsating counterpart, matched by exact name
		// strings; other shaders are left unchanged. Reading mr.material gives the renderer its
		// own material instance.
		if (pulsating)
		{
			// multi channel
			if (mr.material.shader.name == "Vehicle/Vehicle Colormasked (3 channels)")
			{
				// The tint is set only when turning pulsating on; turning it off leaves _Color as
				// it was.
				mr.material.SetColor("_Color", tintColor);
				mr.material.shader = Shader.Find("Vehicle/Vehicle Colormasked Pulsating (3 channels)");
			}
			else if (mr.material.shader.name == "Vehicle/Vehicle Colormasked (single channel)")
			{
				mr.material.SetColor("_Color", tintColor);
				mr.material.shader = Shader.Find("Vehicle/Vehicle Colormasked Pulsating(single channel)");
			}
			else if (mr.material.shader.name == "Vehicle/Vehicle")
			{
				mr.material.SetColor("_Color", tintColor);
				mr.material.shader = Shader.Find("Vehicle/Pulsating tint");
			}
		}
		else
		{
			// multi channel
			if (mr.material.shader.name == "Vehicle/Vehicle Colormasked Pulsating (3 channels)")
			{
				mr.material.shader = Shader.Find("Vehicle/Vehicle Colormasked (3 channels)");
			}
			else if (mr.material.shader.name == "Vehicle/Vehicle Colormasked Pulsating(single channel)")
			{
				mr.material.shader = Shader.Find("Vehicle/Vehicle Colormasked (single channel)");
			}
			else if (mr.material.shader.name == "Vehicle/Pulsating tint")
			{
				mr.material.shader = Shader.Find("Vehicle/Vehicle");
			}
		}
	}

}
