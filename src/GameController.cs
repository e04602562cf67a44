/*
 * Runs the truck-driving session. It spawns the player's truck and camera from the saved profile,
 * applies mods, pattern and colours, and follows the current delivery mission through selection,
 * acceptance, trailer hookup, completion, expiry and cancellation. Most work is started by the
 * GameEvents, PanelsManager and TruckEvents handlers subscribed in OnEnable. A game-scene load
 * waits briefly, calls InstantiateTruck, then raises TruckInstantiated; AfterUILoaded acts on
 * every second call, releasing the truck's physics and restoring mission state. The methods share
 * the current profile (its currentTruck index picks the TruckData used everywhere), the spawned
 * truck and trailer, and the selected pattern mod whose colours feed the recolouring.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using Jalnovio;

/// <summary>
/// Other code and this class itself reach the single instance through Instance.
/// </summary>
public class GameController : Singleton<GameController>{
    /// <summary>
    /// Set by PauseGame and cleared by UnpauseGame, which PanelsManager's show and hide panel
    /// events call.
    /// </summary>
    private bool gamePaused;
    public int distDebug = 50;
	public EnvironmentConfiguration environmentConfiguration;
    public Profile currentProfile;
    public List<ProductObject> productsList;
    public List<TrailerObject> trailersList;
    public List<TruckObject> trucksList;
    public List<CityObject> citiesList;
    public List<MissionsPointObject> missionPointsList;

	public ProfileSlotData currentSlot;
    /// <summary>
    /// Raw GameObject of the spawned truck; currentTruck holds its Vehicle component. AfterUILoaded
    /// and the navigation calls read this field, so they need InstantiateTruck to have run.
    /// </summary>
    private GameObject truck;
    public Vehicle currentTruck;
    public TruckData selectedTruck;
    public GameObject currentTrailer;
    private GameObject _combinedTruckMesh;

    /// <summary>
    /// Pairs two mission points with a distance value; instances are only held in citiesPair.
    /// </summary>
    [System.Serializable]
	public class CitiesPairData{
		public MissionsPointObject missionPoint1;
		public MissionsPointObject missionPoint2;
		public int distance = 0;
	}

	/// <summary>
	/// Pairs two cities with a distance value; instances are only held in cityDistancePairs.
	/// </summary>
	[System.Serializable]
	public class CityDistancePair{
		public CityObject city_1;
		public CityObject city_2;
		public int distance = 0;
	}

	public List<CitiesPairData> citiesPair;
	public List<CityDistancePair> cityDistancePairs;

    /// <summary>
    /// The in-use pattern mod chosen by SetPatternAndColors; its colors list is the channel source
    /// for RepaintTruck and ChangeVehicleMesh.
    /// </summary>
    public ModData selectedPatternData;
    public List<PerksObject> perksSO;

    public int LongHaulPerkDistance;

    Material materialTmp; 

	/// <summary>
	/// Last parking type reported through GameEvents.OnParkingType.
	/// </summary>
	public EndMissionPoint.TriggerActionTypes selectedParking;

    public GameObject cam;

    /// <summary>
    /// Becomes true only when AfterUILoaded finishes its second-call branch; OpenGarage and
    /// CleanupOnExit reset it.
    /// </summary>
    private bool uiLoaded = false;
    /// <summary>
    /// Counts AfterUILoaded calls. That method is subscribed to both OnTruckInstantiated and
    /// OnAfterUILoaded, and its work runs when the count reaches 2.
    /// </summary>
    private int callCounter = 0;
    public GameObject combineMeshTMP;

    public void Start(){

        // The PlayerPrefs flag makes default graphics settings apply only on the first launch, or
        // after the flag is cleared.
        if(!PlayerPrefs.HasKey("DefaultGraphicSettings")){

            GameSettings.GetInstance().SetDefaultGraphicSettings();

            PlayerPrefs.SetInt("DefaultGraphicSettings", 1);
        }

        // Any exception from the test-profile check is swallowed, so startup continues to the
        // store and Facebook setup.
        try {
            environmentConfiguration.CheckTestProfile();
        } catch (Exception) {
            // ignored
        }

        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        MGPaymentSystem.GetInstance().InitStore(environmentConfiguration.store);
        FacebookManager.GetInstance().Init();
        FacebookManager.GetInstance().SetConf(environmentConfiguration.rateUrlIOS, 
                                                environmentConfiguration.rateUrlAndroid,
                                                environmentConfiguration.rateUrlAmazon);
    }

    /// <summary>
    /// Every subscription here has a matching removal in OnDisable. Without it, the static events
    /// would keep calling a disabled or destroyed controller.
    /// </summary>
    void OnEnable(){

        GameEvents.OnMissionSelected += MissionSelected;
		GameEvents.OnParkingComplete += MissionCompleted;
		GameEvents.OnParkingType += ParkingType;

        GameEvents.OnGameSceneLoaded += GameSceneLoaded;

        GameEvents.OnTimeChanged += TimeChanged;

        GameEvents.OnCameraInstantiate += InstantiateCamera;

        // Both events lead to AfterUILoaded; see callCounter.
        GameEvents.OnTruckInstantiated += AfterUILoaded;
        GameEvents.OnAfterUILoaded += AfterUILoaded;

        PanelsManager.OnShowPanel += PauseGame;
        PanelsManager.OnHidePanel += UnpauseGame;

        TruckEvents.OnMissionAccepted += MissionAccepted;
        TruckEvents.OnConnectTrailer += ConnectTrailer;

        GameEvents.OnCancelJob += CancelJob;

    }

    void OnDisable(){

        GameEvents.OnMissionSelected -= MissionSelected;
        GameEvents.OnParkingComplete -= MissionCompleted;
        GameEvents.OnParkingType -= ParkingType;

        GameEvents.OnGameSceneLoaded -= GameSceneLoaded;

        GameEvents.OnTimeChanged -= TimeChanged;

        GameEvents.OnCameraInstantiate -= InstantiateCamera;

        GameEvents.OnTruckInstantiated -= AfterUILoaded;
        GameEvents.OnAfterUILoaded -= AfterUILoaded;

        PanelsManager.OnShowPanel -= PauseGame;
        PanelsManager.OnHidePanel -= UnpauseGame;

        TruckEvents.OnMissionAccepted -= MissionAccepted;
        TruckEvents.OnConnectTrailer -= ConnectTrailer;

        GameEvents.OnCancelJob -= CancelJob;
    }

    void ParkingType(EndMissionPoint.TriggerActionTypes type){
        selectedParking = type;
    }

    /// <summary>
    /// The unload event is raised before the scene switch so listeners can react while the game
    /// scene still exists. uiLoaded is cleared so the next load goes through AfterUILoaded again.
    /// </summary>
    public void OpenGarage(){
        GameEvents.Instance.GameSceneUnloaded();
        SceneManager.LoadScene("preGarage");
        uiLoaded = false;
    }

    public void SetProfile(Profile prof){
        currentProfile = prof;
        GameEvents.Instance.SetProfile();
    }

	/// <summary>
	/// Replaces any existing camera with one placed at the current truck's saved pose. A saved
	/// position of exactly Vector3.zero is taken as unset and swapped for
	/// environmentConfiguration.firstPosition; the rotation is always the saved one.
	/// </summary>
	void InstantiateCamera(){
		if(cam != null){
			Destroy(cam);
		}

		Vector3 position = currentProfile.trucks[currentProfile.profileData.currentTruck].position;
        if (position == Vector3.zero)
        {
            position = environmentConfiguration.firstPosition;

        }
        Quaternion rotation = currentProfile.trucks[currentProfile.profileData.currentTruck].rotation;

        cam = (GameObject)Instantiate(Resources.Load("Camera/Main Camera"), position, rotation);
	}

    void MissionSelected(MissionDataObject mission){

    }

    /// <summary>
    /// Order matters here. Unused mod models are stripped, the pattern is picked, then the mod
    /// models are attached. currentTruck is assigned before RepaintTruck and UpdateTruckValue,
    /// because RepaintTruck reads it. Camera.main must already carry a CamSwitch.
    /// </summary>
    public void InstantiateTruck(){
        Vector3 position = currentProfile.trucks[currentProfile.profileData.currentTruck].position;
        Quaternion rotation = currentProfile.trucks[currentProfile.profileData.currentTruck].rotation;
        // The old truck is removed at once rather than at frame end, so it is gone before the new
        // one is spawned.
        if(currentTruck != null && currentTruck.gameObject != null){
            DestroyImmediate(currentTruck.gameObject);    
        }
        truck = (GameObject)Instantiate(Resources.Load("TrucksPrefabs/"+currentProfile.trucks[currentProfile.profileData.currentTruck].truckObject.prefabName), position, rotation);

        // The truck stays kinematic until AfterUILoaded turns physics back on.
        truck.GetComponent<Rigidbody>().isKinematic = true;

        DeleteModsFromTruckPrefab(truck);
        SetPatternAndColors();
        AddModsToTruckPrefab(truck);

        CamSwitch camSwitch = Camera.main.GetComponent<CamSwitch>();
        camSwitch.truck = truck;
        camSwitch.TruckChanged();

        currentTruck = truck.GetComponent<Vehicle>();
        RepaintTruck();
        UpdateTruckValue(truck);
    }

    /// <summary>
    /// Scans the current truck's mods, skipping null or unused entries. Each used Patterns mod
    /// overwrites selectedPatternData, so the last one in the list wins. If none is found, the
    /// previous selection stays.
    /// </summary>
    public void SetPatternAndColors()
    {
        foreach (ModData modData in currentProfile.trucks[currentProfile.profileData.currentTruck].mods)
        {
            if (modData != null && modData.use)
            {
                if (modData.modObject.type.modTypeName == ModificationsTypeObject.modTypeNames.Patterns)
                {
                    selectedPatternData = modData;
                    materialTmp = Resources.Load("TruckMaterials/" + selectedPatternData.modObject.material) as Material;
                }
            }
        }
    }


    /// <summary>
    /// Colours come from the selected pattern, or an empty list when there is none. An empty list
    /// makes SetColors write no colour properties.
    /// </summary>
    public void RepaintTruck(){
        List<Color> colorsChannels = new List<Color>();
        colorsChannels = selectedPatternData != null ? selectedPatternData.colors : colorsChannels;

        ModelMaterialTag [] materialTags = currentTruck.GetComponentsInChildren<ModelMaterialTag>();

        // Every renderer tagged with ModelMaterialTag gets the pattern's material and then the
        // channel colours. Without a pattern these renderers keep their material.
        if (selectedPatternData != null && selectedPatternData.modObject != null)
        {

            Material patternMaterial = Resources.Load("TruckMaterials/" + selectedPatternData.modObject.material) as Material;

            foreach (ModelMaterialTag mmt in materialTags)
            {
                mmt.gameObject.GetComponent<MeshRenderer>().material = patternMaterial;
                SetColors(mmt.gameObject.GetComponent<MeshRenderer>(), colorsChannels);
            }
        }

        ModificationPrefab[] prefs = currentTruck.GetComponentsInChildren<ModificationPrefab>();


        // For each mod that needs models, every ModificationPrefab renderer on the truck is
        // recoloured again. With two such mods, each renderer is coloured twice with the same
        // values.
        foreach (ModData modData in currentProfile.trucks[currentProfile.profileData.currentTruck].mods)
        {
            if (modData.modObject.needModels)
            {
                foreach (ModificationPrefab pref in prefs)
                {
                    MeshRenderer[] mr = pref.GetComponentsInChildren<MeshRenderer>();
                    foreach (MeshRenderer m in mr)
                    {
                        SetColors(m, colorsChannels);
                    }
                }
            }
        }
    }



    /// <summary>
    /// Writes colours into a MaterialPropertyBlock, so the shared material is not changed. The
    /// existing block is read first, so other properties set on it survive.
    /// </summary>
    public void SetColors(Renderer rend, List<Color> colorsChannels)
    {
        MaterialPropertyBlock _partPropBlock = new MaterialPropertyBlock();

        if (rend != null)
        {

            rend.GetPropertyBlock(_partPropBlock);
            int counter = 0;
            // Colours go to _Color0, _Color1, and so on in list order.
            foreach (Color color in colorsChannels)
            {
                _partPropBlock.SetColor("_Color" + counter++, color);
            }
            // Short lists are padded to three channels. One colour fills _Color0 to _Color2 with
            // the same value; two colours put the second one into _Color2 as well. Three or more
            // are written as given.
            if (colorsChannels.Count == 1)
            {
                _partPropBlock.SetColor("_Color" + counter++, colorsChannels[0]);
                _partPropBlock.SetColor("_Color" + counter++, colorsChannels[0]);
            }


            if (colorsChannels.Count == 2)
            {
                _partPropBlock.SetColor("_Color" + counter++, colorsChannels[1]);
            }

            rend.SetPropertyBlock(_partPropBlock);
        }
        }

    /// <summary>
    /// With no truck passed in, this works on the prefab asset loaded from Resources rather than on
    /// a scene instance. For each used mod that needs models, its model is loaded from a path built
    /// from trukNo and model. It is instantiated into every ModelExtras slot whose modificationType
    /// matches the mod's type.
    /// </summary>
    private GameObject AddModsToTruckPrefab(GameObject truck=null){
        if(truck==null){
            truck = (GameObject)Resources.Load("TrucksPrefabs/" + currentProfile.trucks[currentProfile.profileData.currentTruck].truckObject.prefabName);
        }

        ModelExtras[] extrasArray = truck.GetComponentsInChildren<ModelExtras>();


        List<MeshFilter>  meshFilters = new List<MeshFilter>();  
        List<Mesh> meshArray =     new List<Mesh>(); 

        List<GameObject> objectsToCombine = new List<GameObject>();
        foreach (ModData mod in currentProfile.trucks[currentProfile.profileData.currentTruck].mods)
        {
            if (mod.use && mod.modObject.needModels)
            {
                GameObject modModel=(GameObject)Resources.Load("ModificationsModels/" + mod.modObject.trukNo + "/" + mod.modObject.model);

                foreach (ModelExtras mE in extrasArray)
                {
                    if (mE.modificationType == mod.modObject.type)
                    {
                        modModel = Instantiate(modModel);

                        // Wheel slots take the model's children one by one. Each child is matched
                        // by name to a child of the slot; the child's first MeshRenderer object is
                        // moved under that target's "Handle". A child with no matching target or
                        // no Handle is left where it is.
                        if(mE.wheels){
                            for(int i =0 ;i<modModel.transform.childCount;i++){
								GameObject wheel = modModel.transform.GetChild(i).gameObject;
								
								Transform target = mE.transform.Find(wheel.name);
								if(target != null){
									Transform handle = target.Find ("Handle");
									if (handle != null) {
										wheel = wheel.GetComponentInChildren<MeshRenderer>().gameObject;
										wheel.transform.parent = handle;
										wheel.transform.localPosition = Vector3.zero;
										wheel.transform.localRotation = wheel.transform.rotation;
									}
								}
							}
                        }else{
                            // Other slots take the whole model as a child, placed at the slot's
                            // origin with no extra rotation.
                            modModel.transform.parent = mE.gameObject.transform;
                            modModel.transform.localPosition = Vector3.zero;
                            modModel.transform.localRotation = Quaternion.identity;
                        }

                    }
                }
            }


        }

        return truck;
    }

    /// <summary>
    /// Same property-block write as SetColors, but with no padding. A one-colour list only sets
    /// _Color0.
    /// </summary>
    public void Recolour(Renderer rend, List<Color> colorsChannels)
    {
        MaterialPropertyBlock _partPropBlock = new MaterialPropertyBlock();
        if (rend != null)
        {
            rend.GetPropertyBlock(_partPropBlock);
            int counter = 0;
            foreach (Color color in colorsChannels)
            {
                _partPropBlock.SetColor("_Color" + counter++, color);

            }
            rend.SetPropertyBlock(_partPropBlock);

        }
    }

    public bool IsUILoaded(){
        return uiLoaded;
    }

    public void CleanupOnExit() {
        uiLoaded = false;
    }

    /// <summary>
    /// Destroys every ModificationPrefab whose mod is not in use and whose name matches a
    /// model-based modification of the current truck type. The object is deactivated first, because
    /// Destroy only takes effect at frame end.
    /// </summary>
    private GameObject DeleteModsFromTruckPrefab(GameObject truck){
        GameObject truckTemp = new GameObject();

        ModificationPrefab[] pref = truck.GetComponentsInChildren<ModificationPrefab>();
        Material materialTmp=null;
        foreach(ModificationsTypeObject modTypeObject in currentProfile.trucks[currentProfile.profileData.currentTruck].truckObject.modifications ){

            foreach(ModificationsObject mod in modTypeObject.modifications){
                if (mod.needModels)
                {
                    foreach (ModificationPrefab moP in pref)
                    {
                        if (moP.mod.modificationName == mod.modificationName && moP.mod.use == false)
                        {
                            moP.gameObject.SetActive(false);
                            GameObject.Destroy(moP.gameObject);
                        }

                    }
                }
                if (mod.externalMaterial)
                {
                    foreach (ModificationPrefab moP in pref)
                    {
                        if (moP.mod.modificationName == mod.modificationName)
                        {
                            MeshRenderer[] mr = moP.GetComponentsInChildren<MeshRenderer>();

                            foreach (MeshRenderer m in mr)
                            {

                            }
                        }

                    }
                }

                // Runs once per modification of the truck type, and each run writes the same
                // profile values.
                UpdateTruckValue(truck);
            }
        }
        Destroy(truckTemp);
        return truck;
    }

    /// <summary>
    /// Copies the current TruckData stats onto the truck's components. The truck must have a
    /// Drivetrain on its root and a FuelTank and MobileCarController somewhere below it. The gear
    /// count is the stored gears plus 2; for example, 4 gives 6.
    /// </summary>
    public void UpdateTruckValue(GameObject truck)
    {
        Drivetrain drive = truck.GetComponent<Drivetrain>();
        FuelTank fuelTank = truck.GetComponentInChildren<FuelTank>();
        MobileCarController mobileCarController = truck.GetComponentInChildren<MobileCarController>();
        ProfileData profileData = GameController.Instance.currentProfile.profileData;

        mobileCarController.maxSpeed = GameController.Instance.currentProfile.trucks[profileData.currentTruck].maxSpeed;
        fuelTank.tankCapacity = GameController.Instance.currentProfile.trucks[profileData.currentTruck].maxFuel;
        fuelTank.currentFuel = GameController.Instance.currentProfile.trucks[profileData.currentTruck].currentFuel;
        drive.maxPower = GameController.Instance.currentProfile.trucks[profileData.currentTruck].engine;
        drive.gearCount = (int)GameController.Instance.currentProfile.trucks[profileData.currentTruck].gears+2;
    }

	/// <summary>
	/// Only the back and front entry parking types pass their type to the MissionCompleted panel as
	/// "parking_type"; other types open it with no options. In every case the trailer is destroyed
	/// and both map markers are hidden.
	/// </summary>
	void MissionCompleted(EndMissionPoint.TriggerActionTypes type){
		if(type == EndMissionPoint.TriggerActionTypes.ENTERBACK || type == EndMissionPoint.TriggerActionTypes.ENTERFRONT){
			Dictionary<string, object> options = new Dictionary<string, object>();
			options.Add("parking_type", type);
            PanelsManager.Instance.Open((UIMissionCompleted)PanelsManager.Instance.GetPanelById("MissionCompleted"),options);
		}
		else{
            PanelsManager.Instance.Open((UIMissionCompleted)PanelsManager.Instance.GetPanelById("MissionCompleted"));
		}

		Destroy(currentTrailer);

		MapSourcePoint.Instance.gameObject.SetActive(false);
		MapDestinationPoint.Instance.gameObject.SetActive(false);
	}

    /// <summary>
    /// Started by name as a coroutine so the delay in GameSceneLoad can run.
    /// </summary>
    void GameSceneLoaded(){
        StartCoroutine("GameSceneLoad");
    }

    IEnumerator GameSceneLoad(){
        // WaitForSeconds uses scaled time, so while Time.timeScale is 0 the truck spawn is held
        // back.
        yield return new WaitForSeconds(0.1f);
        Instance.InstantiateTruck();
        // This event also feeds AfterUILoaded through its subscription, so it counts as one of the
        // two calls that release the truck.
        GameEvents.Instance.TruckInstantiated();
        TutorialManager.ShowTutorialPopup("firstopen");
    }

    /// <summary>
    /// Each time tick lowers fatigue by one, but only while a truck exists and fatigue is above
    /// zero. A chosen but not yet accepted mission expires when expiresAt is below totalMinutes
    /// plus timeOffset; for example, expiresAt 600, totalMinutes 590 and offset 20 gives 610, so it
    /// expires and is replaced by an empty MissionDataObject.
    /// </summary>
    void TimeChanged() {
        if (currentTruck && currentProfile.profileData.fatigue > 0) {
            currentProfile.profileData.fatigue--;
            CheckTutorial();
        }

		if(currentProfile.currentMission.trailer != null && !currentProfile.currentMission.isAccepted){
			int totalMinutes = currentProfile.profileData.totalMinutes;
			int timeOffset = environmentConfiguration.timeOffset;
			if(currentProfile.currentMission.expiresAt<totalMinutes+timeOffset){
				currentProfile.currentMission = new MissionDataObject();
				GameEvents.Instance.MissionExpired();
			}
		}
		
	}

    /// <summary>
    /// The fatigue tutorial shows once fatigue drops below 30% of fatigueTime; for example, a
    /// fatigueTime of 100 triggers it at 29 or lower.
    /// </summary>
    void CheckTutorial() {
        if (currentProfile.profileData.fatigue < Instance.environmentConfiguration.fatigueTime * 0.3f) {
            TutorialManager.ShowTutorialPopup("fatigue");
        }
    }

    /// <summary>
    /// Resets unlock state on the ScriptableObject assets in Resources. Only the truck asset named
    /// "Truck1" stays unlocked. Mods marked cantBeUnEquip are forced unlocked and in use; all other
    /// mods are locked and unused.
    /// </summary>
    public void RestartScriptableObjects()
    {
        UnityEngine.Object[] allMods = Resources.LoadAll("Modifications");
        UnityEngine.Object[] allTrucks = Resources.LoadAll("Trucks");

        foreach (TruckObject truk in allTrucks)
        {
            if(truk.name == "Truck1") {
                truk.isUnlocked = true;
                truk.unlocked = true;
                continue;
            }
            
            truk.isUnlocked = false;
            truk.unlocked = false;
        }

        foreach (ModificationsObject mo in allMods)
        {
            if (!mo.cantBeUnEquip)
            {
                mo.use = false;
                mo.unLock = false;
                mo.unlocked = false;
                mo.isUnlocked = false;
            }
            else
            {
                mo.unLock = true;
                mo.unlocked = true;
                mo.isUnlocked = true;
                mo.use = true;
            }
        }
    }

    /// <summary>
    /// Combines the current truck's meshes through MeshBatcher and stores the result. Children of
    /// the given vehicle tagged "MGBatching" are then destroyed and their meshes unloaded. The
    /// combined mesh is placed under the vehicle at its origin, and every active renderer is
    /// recoloured without channel padding.
    /// </summary>
    public void ChangeVehicleMesh(Vehicle truck) {
        if (currentTruck != null) {
            var combinedMesh = MeshBatcher.CombineModel(currentTruck.gameObject, 2);

            if (combinedMesh != null) {
                SetCombinedTruckMesh(combinedMesh);
            }
        }

        MeshFilter[] mf = truck.GetComponentsInChildren<MeshFilter>(false);
        Mesh meshToDestroy = null;
        for (int i = 0; i < mf.Length; i++) {
            if (mf[i].CompareTag("MGBatching")) {
                meshToDestroy = mf[i].sharedMesh;
                Destroy(mf[i].gameObject);
                Resources.UnloadAsset(meshToDestroy);
            }
        }
        Resources.UnloadUnusedAssets();
 
        // Skipped when no combined mesh has ever been stored, for example when currentTruck was
        // null on the first call.
        if (_combinedTruckMesh) {
            _combinedTruckMesh.transform.SetParent(truck.transform);
            _combinedTruckMesh.transform.localPosition = Vector3.zero;
        }

        MeshRenderer[] mr = truck.GetComponentsInChildren<MeshRenderer>(false);
        for (int i = 0; i < mr.Length; i++) {
            Recolour(mr[i], selectedPatternData != null ? selectedPatternData.colors : new List<Color>());
        }
    }

    public GameObject GetCombinedTruckMesh() {
        return _combinedTruckMesh;
    }

    /// <summary>
    /// Keeps only one combined mesh alive: the previous one is destroyed before the new one is
    /// stored. DontDestroyOnLoad keeps it across scene loads.
    /// </summary>
    public void SetCombinedTruckMesh(GameObject combinedMesh) {
        if (_combinedTruckMesh) {
            Destroy(_combinedTruckMesh);//destroy the old one
        }
        _combinedTruckMesh = combinedMesh;//combined parts that MeshBatcher made
        DontDestroyOnLoad(combinedMesh);
    }

    /// <summary>
    /// Acts on every second call, then resets the counter. It turns truck physics on and rebuilds
    /// mission state from the profile. An accepted mission respawns its trailer, a connected
    /// trailer is re-attached, and a chosen but unaccepted mission gets its map markers and route.
    /// </summary>
    private void AfterUILoaded(){
        callCounter++;
        if(callCounter==2){
            if(truck!=null){
                truck.GetComponent<Rigidbody>().isKinematic = false;
            }

            if(currentProfile.currentMission.isAccepted){
                MissionAccepted();
            }

            if(currentProfile.currentMission.isTrailerConnected){
                ConnectTrailer();
            }

            if(currentProfile.currentMission.missionPoint!=null && !currentProfile.currentMission.isAccepted){
                MissionChosen();
            }
            callCounter = 0;

            RefreshRateData();
            this.uiLoaded = true;
        }
    }

    /// <summary>
    /// Copies the store rating links and app ids from the environment configuration into the Rate
    /// singleton.
    /// </summary>
    void RefreshRateData(){
        Rate.getInstance().androidRateUrl = environmentConfiguration.rateUrlAndroid;
        Rate.getInstance().androidAppId = environmentConfiguration.androidRateAppId;
        Rate.getInstance().iOSRateUrl = environmentConfiguration.rateUrlIOS;
        Rate.getInstance().iOSAppId = environmentConfiguration.iOSRateAppId;
        Rate.getInstance().amazonRateUrl = environmentConfiguration.rateUrlAmazon;
    }

    public bool IsGamePaused()
    {
        return this.gamePaused;
    }

    /// <summary>
    /// Stopping Time.timeScale also stalls WaitForSeconds-based coroutines such as GameSceneLoad.
    /// </summary>
    public void PauseGame() {
        Time.timeScale = 0;
        this.gamePaused = true;
    }

    public void UnpauseGame() {
        // Time stays frozen if the Rate dialog holds its own pause; gamePaused is still cleared.
        if(!Rate.getInstance().thisRateIsTotalyPaused){
            Time.timeScale = 1;
        }
        this.gamePaused = false;
    }

    /// <summary>
    /// Spawns the mission trailer at its stored pose and returns early if no trailer or Trailer
    /// component exists; the spawned object stays in the scene in that case. Trailer and cargo
    /// skins, the product model and the map markers follow. The acceptance bookkeeping runs only
    /// the first time, so calls from AfterUILoaded on reload do not shift the delivery time again.
    /// </summary>
    void MissionAccepted(){
		
		MissionDataObject missionData = currentProfile.currentMission;
		Vector3 trailerPosition = missionData.trailerPosition;
		Quaternion trailerRotation = missionData.trailerRotation;
		currentTrailer = (GameObject)Instantiate(Resources.Load("TrailersPrefabs/"+missionData.trailer.prefabName), trailerPosition, trailerRotation);
		
		Trailer t = null;
		if(currentTrailer != null){
			t = currentTrailer.GetComponentInChildren<Trailer>();
		}
		else{
			return;
		}
		
		if(t == null){
			return;
		}
		
		if(missionData.product.trailerSkinName != string.Empty){
			for(int i=0; i<t.materialMesh.Length; i++){
				if(t.materialMesh[i] != null){
					t.materialMesh[i].material.mainTexture = (Texture2D)Resources.Load("TrailerSkins/"+missionData.product.trailerSkinName);
				}
			}
		}
		
		if(missionData.product.prefabName != string.Empty && t.cargoHandle != null){

			UnityEngine.Object productPrefabResource = Resources.Load("ProductPrefabs/"+missionData.product.prefabName);

			if(productPrefabResource != null){

				GameObject productGameObject = (GameObject)Instantiate(productPrefabResource, t.cargoHandle.position, t.cargoHandle.rotation);
				productGameObject.transform.parent = t.cargoHandle;

			}
			else{
				
				// In debug builds, a missing product prefab is marked by a copy of the trailer
				// prefab placed 5 units above the cargo handle.
				if(Debug.isDebugBuild){
					GameObject fallback = (GameObject)Instantiate(Resources.Load("TrailersPrefabs/"+missionData.trailer.prefabName), t.cargoHandle.position+Vector3.up*5, t.cargoHandle.rotation);	
					fallback.transform.parent = t.cargoHandle;
				}

				Debug.LogError("=====Couldn't find prefab for product: \""+missionData.product.prefabName+"\"(product.prefabName) known also as \""+missionData.product.name+"\"(product.name)");
			}
		}

		if(missionData.product.cargoSkinName != string.Empty){
			t.cargoMesh.material.mainTexture = (Texture2D)Resources.Load("TrailerSkins/"+missionData.product.cargoSkinName);
		}
		
		// Applied after the cargo skin, so when both names are set the material replaces the one
		// that just got the skin texture.
		if(missionData.product.cargoMaterialName != string.Empty){
			t.cargoMesh.material = (Material)Resources.Load("TrailerSkins/"+missionData.product.cargoMaterialName);
		}	

		MapMissionPoint mmpSource = null;
		MapMissionPoint mmpDestination = null;

		// Finds the scene map points that match the mission's source and destination. Both must be
		// found, or the marker placement below throws.
		MapMissionPoint[] mapMissionPoints = FindObjectsOfType<MapMissionPoint>();
		foreach(MapMissionPoint mmp in mapMissionPoints){
			if(mmp.missionPoint == missionData.missionPoint){
				mmpSource = mmp;
			}
			
			if(mmp.missionPoint == missionData.destination){
				mmpDestination = mmp;
			}
		}
		// Markers are raised to a fixed height of 100, while MissionChosen places them 10 above
		// their map point.
		MapSourcePoint.Instance.transform.position = new Vector3(mmpSource.missionPoint.trailerSpawnPosition.x, 100, mmpSource.missionPoint.trailerSpawnPosition.z);

		MapDestinationPoint.Instance.transform.position = new Vector3(mmpDestination.gates[0].transform.position.x,
															100,
															mmpDestination.gates[0].transform.position.z);
		MapSourcePoint.Instance.gameObject.SetActive(true);
		MapSourcePoint.Instance.icon.SetActive(true);
		
		MapDestinationPoint.Instance.gameObject.SetActive(true);
		MapDestinationPoint.Instance.icon.SetActive(true);
		
		Debug.Log("xxx MissionAccepted");

		// With the trailer already attached, the route leads to the destination gate; otherwise it
		// leads to the trailer.
		if(currentProfile.currentMission.isTrailerConnected){
			MGNavigation.FindAndDrawPath(truck.transform.position, MapDestinationPoint.Instance.transform.position, 10f, MGNavigation.NavigationDrawMode.VEHICLE, true);
		}
		else{
			MGNavigation.FindAndDrawPath(truck.transform.position, currentProfile.currentMission.trailerPosition, 10f, MGNavigation.NavigationDrawMode.VEHICLE, true);
		}
		
		if(!missionData.isAccepted){
			missionData.isAccepted = true;
			missionData.truckId = Instance.currentProfile.profileData.currentTruck;
			// The deadline is shifted by the current game time minus the stored missionDriveTime,
			// which then holds the acceptance time. For example, totalMinutes 480, offset 20,
			// missionDriveTime 30 and deliveryAt 200 give now 500 and deliveryAt 670.
			int now = currentProfile.profileData.totalMinutes + environmentConfiguration.timeOffset;
			missionData.deliveryAt += now - missionData.missionDriveTime;
			missionData.missionDriveTime = now;

            Profiles.GetInstance().SaveProfile(currentProfile, Profiles.SaveType.AUTOSAVE);
		}
	}

	/// <summary>
	/// The trailer is made kinematic and briefly aligned to the truck's rotation. It is then moved
	/// by the truck position plus the offset from the trailer to its joint point, so connectTrailer
	/// sees the trailer in that pose. Afterwards the original pose is restored. Only the first
	/// connection autosaves.
	/// </summary>
	void ConnectTrailer(){
		currentTrailer.GetComponent<Rigidbody>().isKinematic = true;

		Vector3 trailerPos = currentTrailer.transform.position;
		Quaternion trailerRot = currentTrailer.transform.rotation;
		
		currentTrailer.transform.rotation = currentTruck.transform.rotation;
		currentTrailer.transform.position = currentTruck.transform.position+ (currentTrailer.GetComponent<Trailer>().jointPoint.transform.position - currentTrailer.transform.position) ;
		
		currentTruck.GetComponent<Vehicle>().connectTrailer(currentTrailer.gameObject);
		
		currentTrailer.transform.position = trailerPos;
		currentTrailer.transform.rotation = trailerRot;

		if(!currentProfile.currentMission.isTrailerConnected){
			currentProfile.currentMission.isTrailerConnected = true;
			Profiles.GetInstance().SaveProfile(currentProfile, Profiles.SaveType.AUTOSAVE);
		}
	}

    /// <summary>
    /// Used for a chosen but unaccepted mission. It places both map markers 10 above their map
    /// points and routes the truck to the trailer pickup marker. The same search as in
    /// MissionAccepted needs both map points to exist.
    /// </summary>
    void MissionChosen()
    {
        MissionDataObject missionData = currentProfile.currentMission;
        MapMissionPoint mmpSource = null;
        MapMissionPoint mmpDestination = null;

        MapMissionPoint[] mapMissionPoints = FindObjectsOfType<MapMissionPoint>();
        foreach (MapMissionPoint mmp in mapMissionPoints)
        {
            if (mmp.missionPoint == missionData.missionPoint)
                mmpSource = mmp;
            if (mmp.missionPoint == missionData.destination)
                mmpDestination = mmp;
        }

		MapSourcePoint.Instance.transform.position = new Vector3(	mmpSource.missionPoint.trailerSpawnPosition.x, 
																	mmpSource.gameObject.transform.position.y + 10,
																	mmpSource.missionPoint.trailerSpawnPosition.z);
		
		MapDestinationPoint.Instance.transform.position = new Vector3(	mmpDestination.gates[0].transform.position.x, 
																		mmpDestination.gameObject.transform.position.y + 10,
																		mmpDestination.gates[0].transform.position.z);
        MapSourcePoint.Instance.gameObject.SetActive(true);
        MapSourcePoint.Instance.icon.SetActive(true);
        MapDestinationPoint.Instance.gameObject.SetActive(true);
        MapDestinationPoint.Instance.icon.SetActive(true);

        MGNavigation.FindAndDrawPath(truck.transform.position, MapSourcePoint.Instance.transform.position, 10f, MGNavigation.NavigationDrawMode.VEHICLE, true);
    }

	/// <summary>
	/// Cleanup only runs when a mission with a trailer exists. A penalty is taken as negative
	/// coins; for example, cancelPenalty 200 passes -200. The trailer is disconnected before it is
	/// destroyed. JobCanceled and the autosave happen even when there was no mission.
	/// </summary>
	void CancelJob(bool withPenalty){
		
		if(currentProfile.currentMission.trailer != null){

			if(withPenalty){
				MGPaymentSystem.GetInstance().AddCoins(currentProfile.currentMission.cancelPenalty*-1, ref currentProfile.profileData.coins);
			}

			if(currentTrailer != null){
				if(currentProfile.currentMission.isTrailerConnected){
					currentTruck.disconnectTrailer();
				}

				DestroyImmediate (currentTrailer);
			}

            currentProfile.currentMission = new MissionDataObject();
			MGNavigation.Disable();
			if (MapSourcePoint.Instance != null) {
				MapSourcePoint.Instance.gameObject.SetActive(false);
			}
			if (MapDestinationPoint.Instance != null) {
				MapDestinationPoint.Instance.gameObject.SetActive(false);
			}
		}

		GameEvents.Instance.JobCanceled();
        Profiles.GetInstance().SaveProfile(GameController.Instance.currentProfile, Profiles.SaveType.AUTOSAVE);
	}


    /// <summary>
    /// Returns the non-null city whose cityCenter is nearest. Ties keep the earlier entry, and an
    /// empty or all-null list returns null.
    /// </summary>
    public CityObject GetClosestCity(Vector3 relativeTo)
    {
        float distance = float.MaxValue;
        float currentDistance = 0;
        CityObject cityToReturn = null;
        for (int i = 0; i < citiesList.Count; i++)
        {
            if (citiesList[i] != null)
            {
                currentDistance = Vector3.Distance(relativeTo, citiesList[i].cityCenter);
                if (currentDistance < distance)
                {
                    distance = currentDistance;
                    cityToReturn = citiesList[i];
                }
            }
        }
        return cityToReturn;
    }

    /// <summary>
    /// Same nearest search as GetClosestCity, but it returns the list index, or -1 when no city
    /// qualifies.
    /// </summary>
    public int GetIndexOfCity(Vector3 relativeTo)
    {
        float distance = float.MaxValue;
        float currentDistance = 0;
        int indexToReturn = -1;
        for (int i = 0; i < citiesList.Count; i++)
        {
            if (citiesList[i] != null)
            {
                currentDistance = Vector3.Distance(relativeTo, citiesList[i].cityCenter);
                if (currentDistance < distance)
                {
                    distance = currentDistance;
                    indexToReturn = i;
                }
            }
        }
        return indexToReturn;
    }

    /// <summary>
    /// Returns the first index that holds this exact reference, or -1 when it is not in the list.
    /// </summary>
    public int GetIndexOfCity(CityObject city)
    {
        for (int i = 0; i < citiesList.Count; i++)
        {
            if (citiesList[i] == city)
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Returns null when there is no profile or truck list, or when truckID is not below the list
    /// count.
    /// </summary>
    public TruckData GetTruckByID(int truckID) {
        if (currentProfile != null && currentProfile.trucks != null && currentProfile.trucks.Count > truckID) {
            return currentProfile.trucks[truckID];
        }
        return null;
    }
}
