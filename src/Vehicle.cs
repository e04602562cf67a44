/*
 * Runs a player truck by turning HUD, truck and game events, which it subscribes to in OnEnable,
 * into calls on the car controller and drivetrain. It also switches headlights, wipers, mirrors,
 * driver models and windows according to the camera mode, couples a trailer through a
 * CharacterJoint, and keeps penalty counters. Awake fills carCtrl and swith before Start reads
 * them, and Start sets tank, which Update and the fuel methods rely on. Fuel is polled once a
 * second and written to the current profile. LateUpdate copies the truck's pose into the same
 * profile entry until the scene unloads.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Vehicle : MonoBehaviour {

    /// <summary>
    /// SwitchLights cycles through these in declared order, NONE to LOW_BEAM to HIGH_BEAM and back
    /// to NONE, and the chosen value is passed on through the LightsChanged truck event.
    /// </summary>
    public enum LightsTypes {
        NONE,
        LOW_BEAM,
        HIGH_BEAM
    }

    public LightsTypes lightsType = LightsTypes.NONE;

	public GameObject truckLowBeam = null;
    public GameObject truckHighBeam = null;

    public MeshRenderer lightsMaterial = null;

    public GameObject leftTurnLights;
    public GameObject rightTurnLights;

    public Animator wipers;

    public GameObject mirror;
    /// <summary>
    /// The mirror object stays active while either flag is true (see DisableEnableMirrorCameras).
    /// The HUD flag is toggled by UseOfDriveMirrorByHUD, and the truck flag is set by
    /// ActivateMirror.
    /// </summary>
    private bool isDriveMirrorsUsedOnHUD = false;
    private bool isDriveMirrorsUsedOnTruck = false;

    /// <summary>
    /// Cleared by disconnectTrailer and set again in Update once the truck is more than 3 units
    /// from disconnectPosition. connectTrailer does nothing while it is false, so the trailer that
    /// was just dropped is not picked up again straight away.
    /// </summary>
    public bool isReadyToConnect = true;
    private Vector3 disconnectPosition = Vector3.zero;

    /// <summary>
    /// Its truck field is compared with this gameObject so that HUD input is ignored by any vehicle
    /// other than the one the camera switch tracks.
    /// </summary>
    public CamSwitch swith;

    public GameObject[] externals;
    public GameObject[] internals;

    public CharacterJoint cj;
    public GameObject currentTrailer = null;

    public GameObject jointPoint;

    public float acceleration;
    public Vector3 lastVelocity;

    public Drivetrain drivetrain;
    public bool isBreaking;
    public TruckObject truck;

    public FuelTank tank;
    /// <summary>
    /// Cleared when the game scene unloads, which stops LateUpdate from writing the pose into the
    /// profile.
    /// </summary>
    private bool isSaving = true;

    /// <summary>
    /// The fuel value last reported by UpdateFuel. A new report is made only when the tank differs
    /// from this value.
    /// </summary>
    public float _currentFuel = 0.0f;

    public MobileCarController carCtrl;

    /// <summary>
    /// Penalty counters: fares grows by 200 on each hard collision and lights by 100 on each
    /// red-light event. MissionSelected resets both to 0.
    /// </summary>
    public int fares = 0;
    public int lights = 0;

    public Transform particleSpawnPoint;
    
    [Header("Driver Hands")]
	public GameObject driverArms;
	public GameObject driverModel;
	/// <summary>
	/// Chooses whether HandsInVehicleController drives the arms animator (true) or the full driver
	/// model animator (false).
	/// </summary>
	public bool handsVisible = false;

    public Transform mainCamHandle = null;
    public Transform tunnelCamHandle = null;
    public SteeringWheel wheel = null;

    /// <summary>
    /// Cached on first use in LateUpdate from the profile's current truck entry. Being a reference,
    /// writes to it update that entry.
    /// </summary>
    private TruckData currentTruck;

    public Transform reverseCamStart = null;
    public Transform reverseCamEnd = null;

	public Transform camRaycast;

    [HideInInspector] public MGVehicleNavigator navigator;

    public GameObject[] interiorWindows;
    public GameObject[] exteriorWindows;

    public void Awake()
	{
		// The vehicle survives scene loads, which is why a scene-unload event is needed to stop
		// pose saving.
		DontDestroyOnLoad(this.gameObject);
        if(carCtrl == null)
        {
            // Searches children here. Start later falls back to this object itself if nothing was
            // found.
            carCtrl = gameObject.GetComponentInChildren<MobileCarController>();
        }

        if(truckLowBeam != null) {
			truckLowBeam.SetActive(false);
		}
        if(truckHighBeam != null) {
			truckHighBeam.SetActive(false);
		}

        if(swith == null)
        {
            // Camera.main is null when no camera is tagged MainCamera, so a main camera must exist
            // by the time Awake runs.
            swith = Camera.main.GetComponent<CamSwitch>();
        }

        navigator = GetComponent<MGVehicleNavigator>();

        // Both global shader switches start at 0, which matches the default NONE lights state.
        Shader.SetGlobalFloat("_LightsOn", 0);
		Shader.SetGlobalFloat("_LightSwitch", 0);
	}

	/// <summary>
	/// In driver view the external models are hidden and the internal ones shown, and the reverse
	/// otherwise. An empty externals array returns early, so internals are then left untouched even
	/// if that array is not empty.
	/// </summary>
	void SwitchExternals(bool driverView)
    {
        if(externals.Length == 0)
        {
            return;
        }
        if(driverView)
        {
            for(int i = 0; i < externals.Length; i++)
            {
                externals[i].SetActive(false);
            }
            for(int i = 0; i < internals.Length; i++)
            {
                internals[i].SetActive(true);
            }
        }
        else
        {
            for (int i = 0; i < externals.Length; i++)
            {
                externals[i].SetActive(true);
            }
            for (int i = 0; i < internals.Length; i++)
            {
                internals[i].SetActive(false);
            }
        }
    }
	// Use this for initialization

	void Start ()
	{
        if(drivetrain == null)
        {
            drivetrain = this.GetComponent<Drivetrain>();
        }

        if(carCtrl == null)
        {
            carCtrl = this.GetComponent<MobileCarController>();
        }

		// The drivetrain must have at least one fuel tank, otherwise indexing slot 0 throws.
		tank = drivetrain.fuelTanks [0];

        if (wipers != null)
        {
            wipers.SetBool("startWipers", false);
        }
        
		// initial layer
		driverArms.layer = LayerMask.NameToLayer("Invisible");
		

		for (int i = 0; i < driverArms.GetComponentsInChildren<SkinnedMeshRenderer>().Length; i++) {
			driverArms.GetComponentsInChildren<SkinnedMeshRenderer>()[i].gameObject.layer = LayerMask.NameToLayer("Invisible");
		}

		driverModel.layer = LayerMask.NameToLayer("Player");

		for (int i = 0; i < driverModel.GetComponentsInChildren<SkinnedMeshRenderer>().Length; i++) {
			driverModel.GetComponentsInChildren<SkinnedMeshRenderer>()[i].gameObject.layer = LayerMask.NameToLayer("Player");
		}
        
        // Exterior windows go to Player and interior windows to Invisible. Next, the mirror and
        // gearbox settings are applied, which may set the truck mirror flag. Last, the mirror
        // object's active state is derived from both flags, so this order must hold.
        ChangeWindshieldVisibility(false);
        GameSettingsChanged();
        DisableEnableMirrorCameras();
    }


    /// <summary>
    /// With interior false, exterior windows go on Player and interior windows on Invisible. With
    /// interior true the two layers are swapped, so the interior windows become visible. Null
    /// entries are skipped.
    /// </summary>
    public void ChangeWindshieldVisibility(bool interior)
    {
        int exteriorLayer = LayerMask.NameToLayer("Player");
        int interiorLayer = LayerMask.NameToLayer("Invisible");
        
        if (interior)
        {
            int temp = exteriorLayer;
            exteriorLayer = interiorLayer;
            interiorLayer = temp;
        }

        for (int i = 0; i < exteriorWindows.Length; i++)
        {
            if(exteriorWindows[i] != null)
            {
                exteriorWindows[i].layer = exteriorLayer;
            }
        }

        for (int i = 0; i < interiorWindows.Length; i++)
        {
            if (interiorWindows[i] != null)
            {
                interiorWindows[i].layer = interiorLayer;
            }
        }
    }

    //rotation of hands in truck;
    public void HandsInVehicleController(bool handsInVehicle)
    {
        if (carCtrl != null)
        {
            if (handsInVehicle)
            {
                // Both animators take the controller's steering input as Blend and the steering
                // wheel's current angle as SteerAngle. This runs every frame from Update.
                driverArms.GetComponent<Animator>().SetFloat("Blend", carCtrl.steering);
                driverArms.GetComponent<Animator>().SetFloat("SteerAngle", wheel.currentAngle);
            }
            else
            {
                driverModel.GetComponent<Animator>().SetFloat("Blend", carCtrl.steering);
                driverModel.GetComponent<Animator>().SetFloat("SteerAngle", wheel.currentAngle);
            }
        }
    }
    
	void OnEnable()
	{
		// Each handler added here is removed in OnDisable. Removing by method group matches these
		// wrapped delegates because delegate equality compares target and method. The two lists
		// must stay in step.
		HudEvents.OnPedalPressAction += new HudEvents.PedalPressedAction (PedalPressed);
		HudEvents.OnPedalReleaseAction += new HudEvents.PedalReleasedAction (PedalReleased);
		HudEvents.OnDirectionChangeAction += new HudEvents.DirectionChangedAction (DirectionChanged);
		HudEvents.OnGearChangeAction += new HudEvents.GearChangedAction (GearChanged);
		HudEvents.OnSteerChangeAction += new HudEvents.SteerChangedAction (SteerChanged);
        GameEvents.OnCameraChanged += GameCameraChanged;
        GameSettings.OnGameSettingsChanged += GameSettingsChanged;

        TruckEvents.OnEngineAction += new TruckEvents.EngineEventAction(EngineAction);

        HudEvents.OnCruiseControlActivateAction += CruiseControlActivate;
        HudEvents.OnCruiseControlDeactivateAction += CruiseControlDectivate;

        GameEvents.OnParkingComplete += new GameEvents.ParkingCompleteAction(ParkingComplete);
        TruckEvents.OnDriveMirrorsUse += UseOfDriveMirrorByHUD;

        GameEvents.OnMissionSelected += MissionSelected;

        TruckEvents.OnCollisionOccurr += VehicleCollision;
        TruckEvents.OnRedLightAction += VehicleLightTicket;
        
        HudEvents.OnTurnOnWipersAction += TurnWipersOn;
        HudEvents.OnTurnOffWipersAction += TurnWipersOff;

        TruckEvents.OnLightsChangedAction += LightsChanged;

        GameEvents.OnGameSceneUnloaded += GameSceneUnloaded;

        // Stopping by name first prevents a second CheckFuel loop when the component is re-enabled
        // while the previous loop is still running.
        StopCoroutine("CheckFuel");
		StartCoroutine("CheckFuel");
        // The vehicle starts in the exterior view, with external models shown.
        SwitchExternals(false);
	}

	void OnDisable()
	{
		HudEvents.OnPedalPressAction -= PedalPressed;
		HudEvents.OnPedalReleaseAction -= PedalReleased;
		HudEvents.OnDirectionChangeAction -= DirectionChanged;
		HudEvents.OnGearChangeAction -= GearChanged;
		HudEvents.OnSteerChangeAction -= SteerChanged;
        GameEvents.OnCameraChanged -= GameCameraChanged;
        GameSettings.OnGameSettingsChanged -= GameSettingsChanged;

        TruckEvents.OnEngineAction -= EngineAction;

        HudEvents.OnCruiseControlActivateAction -= CruiseControlActivate;
        HudEvents.OnCruiseControlDeactivateAction -= CruiseControlDectivate;
        GameEvents.OnParkingComplete -= ParkingComplete;
        TruckEvents.OnDriveMirrorsUse -= UseOfDriveMirrorByHUD;
        GameEvents.OnMissionSelected -= MissionSelected;

        TruckEvents.OnCollisionOccurr -= VehicleCollision;
        TruckEvents.OnRedLightAction -= VehicleLightTicket;
        HudEvents.OnTurnOnWipersAction -= TurnWipersOn;
        HudEvents.OnTurnOffWipersAction -= TurnWipersOff;

        TruckEvents.OnLightsChangedAction -= LightsChanged;

        GameEvents.OnGameSceneUnloaded -= GameSceneUnloaded;
    }

    public void GameSceneUnloaded()
    {
        isSaving = false;
    }

    /// <summary>
    /// Sets _LightsOn to 0.4 for low beam, 1.0 for high beam and 0 for off, then raises the event.
    /// This object's own LightsChanged handler receives it and sets the beam objects and
    /// _LightSwitch. For example, LOW_BEAM becomes HIGH_BEAM with _LightsOn 1.0 and then
    /// _LightSwitch 2.
    /// </summary>
    public void SwitchLights()
	{
		switch (lightsType) {
		case LightsTypes.NONE:
			lightsType = LightsTypes.LOW_BEAM;
			Shader.SetGlobalFloat ("_LightsOn", 0.4f);
			break;
		case LightsTypes.LOW_BEAM:
			lightsType = LightsTypes.HIGH_BEAM;
			Shader.SetGlobalFloat ("_LightsOn", 1.0f);
			break;
		case LightsTypes.HIGH_BEAM:
			lightsType = LightsTypes.NONE;
			Shader.SetGlobalFloat ("_LightsOn", 0.0f);
			break;
		default:
			break;
		}
		TruckEvents.GetInstance ().LightsChanged (lightsType);
	}

    void OnCollisionEnter(Collision col)
    {
    }

    private void TurnWipersOn()
    {
        if (wipers != null)
        {
            wipers.SetBool("startWipers", true);
        }
    }

    private void TurnWipersOff()
    {
        if (wipers != null)
        {
            wipers.SetBool("startWipers", false);
        }
    }

    /// <summary>
    /// Any parking trigger type detaches the trailer. The type argument is ignored.
    /// </summary>
    private void ParkingComplete(EndMissionPoint.TriggerActionTypes type)
    {
        disconnectTrailer();
    }

    /// <summary>
    /// Reads the animator directly, so wipers must be assigned here, unlike the two toggles above,
    /// which skip a null animator.
    /// </summary>
    public bool isWipersOn { get { return wipers.GetBool("startWipers"); } }

    /// <summary>
    /// Only START and STOP are acted on. Every other engine event type falls through to default and
    /// is ignored.
    /// </summary>
    public void EngineAction(TruckEvents.EngineEventTypes type)
	{
		switch (type) {
		case TruckEvents.EngineEventTypes.START:
			StartEngine ();
			break;
		case TruckEvents.EngineEventTypes.STOP:
			StopEngine ();
			break;
		default:
			break;
		}
	}
    
    /// <summary>
    /// Showing activates the mirror object if needed. Hiding leaves the object active and only
    /// disables its MeshRenderers, so callers deactivate the object separately when neither flag is
    /// set.
    /// </summary>
    private void ActivateMirror(bool show)
    {
        if(mirror != null)
        {
            if (show && !mirror.activeInHierarchy)
            {
                mirror.SetActive(show);
            }
            isDriveMirrorsUsedOnTruck = show;
            MeshRenderer[] rend = mirror.GetComponentsInChildren<MeshRenderer>();
            foreach (var r in rend)
            {
                r.enabled = show;
            }
        }
    }

    private void GameCameraChanged(CamSwitch.CamMode mode)
    {
       
        if (mode == CamSwitch.CamMode.DRIVER)
        {
            // The mirror is shown in driver view only when the graphics quality setting equals 2.
            ActivateMirror((GameSettings.GetInstance().GetGraphicsQuality() == 2 ? true : false));
            SwitchExternals(true);
        }
        else
        {
            ActivateMirror(false);
            SwitchExternals(false);
            if(!isDriveMirrorsUsedOnHUD && !isDriveMirrorsUsedOnTruck)
            {
                mirror.SetActive(false);
            }
        }
    }

    private void UseOfDriveMirrorByHUD()
    {
        // Each HUD mirror event flips the flag, so two events in a row return it to its previous
        // state.
        this.isDriveMirrorsUsedOnHUD = !isDriveMirrorsUsedOnHUD;
        DisableEnableMirrorCameras();
    }

    private void DisableEnableMirrorCameras()
    {
        if(!isDriveMirrorsUsedOnHUD && !isDriveMirrorsUsedOnTruck)
        {
            mirror.SetActive(false);
            return;
        }
        mirror.SetActive(true);
    }

    private void GameSettingsChanged()
    {
        if(swith == null)
        {
            return;
        }
        if (swith.camMode == CamSwitch.CamMode.DRIVER)
        {
            ActivateMirror((GameSettings.GetInstance().GetGraphicsQuality() == 2 ? true : false));
        }
        else
        {
            ActivateMirror(false);
        }

        if (carCtrl != null && carCtrl.drivetrain != null)
        {
            // Gearbox type 0 selects an automatic with a 1.0 s shift time. Any other value selects
            // manual shifting with 0.3 s.
            carCtrl.drivetrain.automatic = (GameSettings.GetInstance().GetGBType() == 0 ? true : false);
            carCtrl.drivetrain.shiftTime = (GameSettings.GetInstance().GetGBType() == 0 ? 1.0f : 0.3f);
        }
    }

    private void PedalPressed(Pedal.PedalTypes type)
    {
        // swith must be assigned here, since its truck field is read with no null check.
        if(this.gameObject != swith.truck)
        {
            return;
        }
        switch (type)
        {
            case Pedal.PedalTypes.THROTTLE:
                carCtrl.setThrottle();
                carCtrl.throttlePressed = true;
                break;
            // Braking cancels cruise control before applying the handbrake, and isBreaking records
            // the held pedal.
            case Pedal.PedalTypes.BREAK:
                isBreaking = true;
                if (drivetrain.cruiseControl)
                {
                    HudEvents.GetInstance().CruiseControlDeactivate();
                }
                carCtrl.setHandBrake();
                break;

            case Pedal.PedalTypes.LEFT:
                carCtrl.setSteerValue(-1f);
                break;
            case Pedal.PedalTypes.RIGHT:
                carCtrl.setSteerValue(1f);
                break;
        }
    }

	private void PedalReleased(Pedal.PedalTypes type)
    {
        if (this.gameObject != swith.truck)
        {
            return;
        }
        switch (type)
        {
            case Pedal.PedalTypes.THROTTLE:
                // While cruise control is on, releasing the pedal keeps the throttle set so that
                // speed is held. Only throttlePressed is cleared.
                if (!carCtrl.drivetrain.cruiseControl)
                {
                    carCtrl.unsetThrottle();
                }
                
                carCtrl.throttlePressed = false;
                break;
            case Pedal.PedalTypes.BREAK:
                isBreaking = false;
                carCtrl.unsetHandBrake();
                break;
            // Releasing either steering pedal centres steering to 0, even if the other pedal is
            // still held.
            case Pedal.PedalTypes.LEFT:
                carCtrl.setSteerValue(0);
                break;
            case Pedal.PedalTypes.RIGHT:
                carCtrl.setSteerValue(0);
                break;
        }
    }

    /// <summary>
    /// Activates at most one beam object and sets _LightSwitch to 0, 1 or 2, both globally and on
    /// lightsMaterial. Reading .material gives that renderer its own material instance, and the
    /// HasProperty check skips materials without the property.
    /// </summary>
    private void LightsChanged(LightsTypes type)
    {
        switch (type)
        {
            case LightsTypes.NONE:
                if (truckLowBeam != null)
                {
                    truckLowBeam.SetActive(false);
                }
                if (truckHighBeam != null)
                {
                    truckHighBeam.SetActive(false);
                }
                Shader.SetGlobalFloat("_LightSwitch", 0);
                if (lightsMaterial != null && lightsMaterial.material.HasProperty("_LightSwitch")){
                    lightsMaterial.material.SetFloat("_LightSwitch", 0);
                }
                break;
            case LightsTypes.LOW_BEAM:
                if (truckLowBeam != null)
                {
                    truckLowBeam.SetActive(true);
                }
                if (truckHighBeam != null)
                {
                    truckHighBeam.SetActive(false);
                }
                Shader.SetGlobalFloat("_LightSwitch", 1);
                if (lightsMaterial != null && lightsMaterial.material.HasProperty("_LightSwitch"))
                {
                    lightsMaterial.material.SetFloat("_LightSwitch", 1);
                }
                break;
            case LightsTypes.HIGH_BEAM:
                if (truckLowBeam != null)
                {
                    truckLowBeam.SetActive(false);
                }
                if (truckHighBeam != null)
                {
                    truckHighBeam.SetActive(true);
                }
                Shader.SetGlobalFloat("_LightSwitch", 2);
                if (lightsMaterial != null && lightsMaterial.material.HasProperty("_LightSwitch"))
                {
                    lightsMaterial.material.SetFloat("_LightSwitch", 2);
                }
                break;
        }
    }

	/// <summary>
	/// Changing direction cancels cruise control, allows the drivetrain to shift again and sets
	/// forward or reverse. Any other gear state changes nothing beyond the first two steps.
	/// </summary>
	private void DirectionChanged(GearShift.GearStates state)
    {
        if(this.gameObject != swith.truck || carCtrl == null)
        {
            return;
        }
        if (drivetrain.cruiseControl)
        {
            HudEvents.GetInstance().CruiseControlDeactivate();
        }
        this.GetComponent<Drivetrain>().CanShiftAgain = true;
        switch (state)
        {
            case GearShift.GearStates.FORWARD:
				carCtrl.setDirection(true);
                break;
            case GearShift.GearStates.REVERS:
				carCtrl.setDirection(false);
				break;
        }
    }

    //steering
    private void SteerChanged(int value)
    {
        if (this.gameObject != swith.truck)
        {
            return;
        }
		carCtrl.setSteerValue(value);
    }

    /// <summary>
    /// Moves the trailer by the offset between the two joint points so that they coincide. For
    /// example, a trailer joint at (0,1,5) and a truck joint at (0,1,3) give an offset of (0,0,2),
    /// and the trailer moves 2 units back along z. An existing CharacterJoint is reused.
    /// </summary>
    public void connectTrailer(GameObject trailer)
    {
        if (!isReadyToConnect)
            return;

        this.currentTrailer = trailer;

        Trailer current_trailer = currentTrailer.GetComponent<Trailer>();

        Vector3 trailer_adjust;

        trailer_adjust = current_trailer.jointPoint.GetComponent<Transform>().position - this.jointPoint.GetComponent<Transform>().position;
        trailer.GetComponent<Transform>().position = trailer.GetComponent<Transform>().position - trailer_adjust;

        current_trailer.DisableCollider();
        current_trailer.isConnected = true;
        current_trailer.jointCollider.SetActive(false);
        current_trailer.AttachLights(this);

        current_trailer.Activate();

        cj = this.gameObject.GetComponent<CharacterJoint>();

        if (cj == null)
            cj = this.gameObject.AddComponent<CharacterJoint>();

        // The anchor is in this object's local space, while localPosition is relative to
        // jointPoint's parent. The two agree when jointPoint is a direct child of this transform.
        cj.anchor = this.jointPoint.GetComponent<Transform>().localPosition;
        cj.connectedBody = this.currentTrailer.GetComponent<Rigidbody>();

        cj.enableCollision = true;
        SoftJointLimit swingLimit1;
        SoftJointLimit swingLimit2;
        SoftJointLimit lowTwistLimit;
        SoftJointLimit highTwistLimit;
        swingLimit1 = new SoftJointLimit();
        swingLimit2 = new SoftJointLimit();
        lowTwistLimit = new SoftJointLimit();
        highTwistLimit = new SoftJointLimit();

        // Zero twist limits and a zero swing2 limit leave swinging about the swing1 axis as the
        // only free motion, up to 80 degrees.
        lowTwistLimit.limit = 0;
        highTwistLimit.limit = 0;
        cj.lowTwistLimit = lowTwistLimit;
        cj.highTwistLimit = highTwistLimit;

        swingLimit1.limit = 80;
        cj.swing1Limit = swingLimit1;

        swingLimit2.limit = 0;
        cj.swing2Limit = swingLimit2;

        TutorialManager.ShowTutorialPopup("connecttrailer");

        TruckEvents.GetInstance().TrailerConnected();
    }

    /// <summary>
    /// Destroy removes the joint at the end of the frame. Recording the position lets Update
    /// re-enable connecting only after the truck has moved more than 3 units away.
    /// </summary>
    public void disconnectTrailer()
    {
        if (currentTrailer == null)
        {
            return;
        }

        cj = this.gameObject.GetComponent<CharacterJoint>();
        Destroy(cj);
        cj = null;
        isReadyToConnect = false;
        disconnectPosition = this.transform.position;
        currentTrailer.GetComponent<Trailer>().Deactivate();
        currentTrailer.GetComponent<Trailer>().isConnected = false;
        currentTrailer = null;

        TruckEvents.GetInstance().TrailerDisconnected();
    }
	/*
	 *Manual gear box method
	 */
	private void GearChanged(GearShiftManual.GearStates state)
    {
		// The neutral check below reads nextGear from the previous shift, before this event's
		// shift is made. In that case it cancels cruise control.
		if (carCtrl == null)
			carCtrl = this.gameObject.GetComponent<MobileCarController> ();

        this.GetComponent<Drivetrain>().CanShiftAgain = true;

        if(carCtrl.drivetrain.nextGear == carCtrl.drivetrain.neutral)
        {
            HudEvents.GetInstance().CruiseControlDeactivate();
        }

		switch (state) {
		case GearShiftManual.GearStates.UP:
			// Shifts up only below the top index (gearCount - 1) and not during a shift. If the
			// resulting next gear is neutral, the direction is set to forward.
			if (carCtrl.drivetrain.gear < carCtrl.drivetrain.gearCount - 1 && !carCtrl.drivetrain.changingGear) {
				carCtrl.drivetrain.Shift (carCtrl.drivetrain.gear + 1);
                    if (carCtrl.drivetrain.nextGear == carCtrl.drivetrain.neutral)
                    {
                        carCtrl.setDirection(true);
                    }
                }
			break;
		case GearShiftManual.GearStates.DOWN:
			// Shifts down only above index 0. Landing on firstReverse flips the controller to
			// reverse.
			if (carCtrl.drivetrain.gear > 0 && !carCtrl.drivetrain.changingGear) {
				carCtrl.drivetrain.Shift (carCtrl.drivetrain.gear - 1);
				if (carCtrl.drivetrain.nextGear == carCtrl.drivetrain.firstReverse) {
					carCtrl.setDirection (false);
				}
			}
			break;
		case GearShiftManual.GearStates.FIRST:
			// Jumps straight to the first gear only from an index above 0, so it does nothing from
			// index 0.
			if (carCtrl.drivetrain.gear > 0 && !carCtrl.drivetrain.changingGear) {
				carCtrl.drivetrain.Shift (carCtrl.drivetrain.first);
			}
			break;
		default:
			break;
		}
	}

    void Update()
    {
        // Re-arms trailer coupling once the truck is more than 3 units from where it dropped the
        // trailer, measured as straight-line distance each frame.
        if(!isReadyToConnect)
        {
            float dist = Vector3.Distance(this.transform.position, disconnectPosition);
            if (dist > 3)
            {
                isReadyToConnect = true;
            }
        }

        if (Input.GetKeyUp(KeyCode.End))
        {
            this.disconnectTrailer();
        }

        if(Input.GetKeyDown(KeyCode.LeftShift))
        {
            TruckEvents.GetInstance().SoundHorn(this);
        }

        // The tank counts as empty only at exactly 0. StopEngine clears engineStarted through
        // Deactivate, so this block fires once, and again only after the engine is restarted.
        if (tank.currentFuel == 0 && carCtrl.drivetrain.engineStarted)
        {
            HudEvents.GetInstance().CruiseControlDeactivate();
            StopEngine();

            Jalnovio.Singleton<GameEvents>.Instance.EmptyTank();
        }

		HandsInVehicleController (handsVisible);
    }

    /// <summary>
    /// Plays the start sound at once, and the engine becomes active through Activate 1.3 s later.
    /// </summary>
    private void StartEngine()
    {
        carCtrl.transform.GetComponent<SoundController>().startEngineSource.Play();
        StartCoroutine("StartEngineCoroutine");
    }

    IEnumerator StartEngineCoroutine()
    {
        yield return new WaitForSeconds(1.3f);
        Activate();
    }

    /// <summary>
    /// Returns when the engine is not running. Otherwise it cuts the engine, sound and gear label
    /// at once and raises STOPPED 1.3 s later. Physics stays dynamic, unlike Disable.
    /// </summary>
    private void StopEngine()
    {
        if(!IsEngineStarted())
        {
            return;
        }

        Deactivate();
        carCtrl.transform.GetComponent<SoundController>().stopEngineSource.Play();
        HudEvents.GetInstance().CruiseControlDeactivate();
        StartCoroutine("StopEngineCoroutine");
    }

    IEnumerator StopEngineCoroutine()
    {
        yield return new WaitForSeconds(1.3f);
        TruckEvents.GetInstance().EngineAction(TruckEvents.EngineEventTypes.STOPPED);
    }

    public bool IsEngineStarted()
    {
        return carCtrl.drivetrain.engineStarted;
    }

    /// <summary>
    /// Makes the body dynamic, restores the sound volume from settings and shows the gear label.
    /// Index 0 shows "R" and index n shows n - 1, so index 3 shows "2".
    /// </summary>
    public void Activate()
    {
        TruckEvents.GetInstance().EngineAction(TruckEvents.EngineEventTypes.STARTED);
        this.GetComponent<Rigidbody>().isKinematic = false;
        this.GetComponent<SoundController>().mainVolume = GameSettings.GetInstance().GetSoundValue();
        this.GetComponent<Drivetrain>().engineStarted = true;
        HudEvents.GetInstance().GearShift(drivetrain.gear == 0 ? "R" : (drivetrain.gear-1).ToString());
    }

    public void Deactivate()
    {
        this.GetComponent<Drivetrain>().engineStarted = false;
        HudEvents.GetInstance().GearShift("-");
        this.GetComponent<SoundController>().mainVolume = 0f;
    }

    /// <summary>
    /// Freezes the truck, and any coupled trailer, by making their rigidbodies kinematic.
    /// </summary>
    public void Disable()
    {
        this.GetComponent<Rigidbody>().isKinematic = true;
        if (currentTrailer != null)
        {
            currentTrailer.GetComponent<Rigidbody>().isKinematic = true;
        }
    }
    
	/// <summary>
	/// Polls once per second for as long as the coroutine runs, so fuel changes reach the profile
	/// and HUD with up to a second of delay.
	/// </summary>
	IEnumerator CheckFuel()
    {
		while(true)
        {
			yield return new WaitForSeconds(1);
			UpdateFuel();
		}
	}

	/// <summary>
	/// Acts only when the tank differs from the last reported value. It writes the level into the
	/// current profile's active truck entry and raises FuelChanged with the level and capacity.
	/// </summary>
	public void UpdateFuel()
    {
        if (this._currentFuel != tank.currentFuel)
        {
            Profile current_profile = Jalnovio.Singleton<GameController>.Instance.currentProfile;
            current_profile.trucks[current_profile.profileData.currentTruck].currentFuel = tank.currentFuel;
            TruckEvents.GetInstance().FuelChanged(tank.currentFuel, tank.tankCapacity);
            this._currentFuel = tank.currentFuel;
        }
    }

    public void SetFuel(float value)
    {
        tank.currentFuel = value;
    }

    public float GetFuel()
    {
        return tank.currentFuel;
    }

    public void FillUp()
    {
        tank.currentFuel = tank.tankCapacity;
        TutorialManager.SkipTutorialPage("fuel");
    }

    /// <summary>
    /// Counts as full when less than 1 unit below capacity. For example, capacity 400 and level
    /// 399.5 give a difference of 0.5, so the tank is full.
    /// </summary>
    public bool IsFuelFull()
    {
        if (tank.tankCapacity - tank.currentFuel < 1)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Only an exact 0 counts as empty, so a level of 0.01 returns false.
    /// </summary>
    public bool IsFuelEmpty()
    {
        if (tank.currentFuel == 0)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// The amount is added as given, with no cap at tankCapacity in this method.
    /// </summary>
    public void AddFuel(float amount)
    {
        tank.currentFuel += amount;
        TutorialManager.SkipTutorialPage("fuel");
    }

	bool stan;
	public void SetCruiseSpeedChanged(bool _state){
		stan=_state;
    }

	/// <summary>
	/// Ignored while the engine is off. The target speed is capped at maxSpeedOrig, so with a cap
	/// of 90 a request of 120 gives 90 and a request of 60 gives 60.
	/// </summary>
	public void CruiseControlActivate(float speed)
	{
        if (!carCtrl.drivetrain.engineStarted)
        {
            return;
        }
        if(speed <= carCtrl.maxSpeedOrig)
        {
            carCtrl.maxSpeedCC = speed;
        }
        else
        {
            carCtrl.maxSpeedCC = carCtrl.maxSpeedOrig;
        }
		
		carCtrl.drivetrain.cruiseControl = true;
		stan = false;
	}
    
    /// <summary>
    /// Also releases the throttle, even when the throttle pedal is still held.
    /// </summary>
    public void CruiseControlDectivate()
    {
        carCtrl.drivetrain.cruiseControl = false;
        carCtrl.unsetThrottle();
    }

    private void VehicleLightTicket()
    {
        lights += 100;
    }

    /// <summary>
    /// Only HARD collisions cancel cruise control and add 200 to fares. Other collision types are
    /// ignored.
    /// </summary>
    private void VehicleCollision(CollisionTrigger.CollisionTypes type, Collision collision)
    {
        switch(type)
        {
            case CollisionTrigger.CollisionTypes.HARD:
                if (carCtrl.drivetrain.cruiseControl)
                {
                    HudEvents.GetInstance().CruiseControlDeactivate();
                }
                fares += 200;
                break;
        }
    }

    private void MissionSelected(MissionDataObject mission)
    {
        lights = 0;
        fares = 0;
    }

    /// <summary>
    /// While isSaving is true the pose is copied every frame, so the profile entry holds the last
    /// pose from before the scene unloaded.
    /// </summary>
    private void LateUpdate()
    {
        if(currentTruck == null)
        {
            currentTruck = Jalnovio.Singleton<GameController>.Instance.currentProfile.trucks[Jalnovio.Singleton<GameController>.Instance.currentProfile.profileData.currentTruck];
        }
        if(currentTruck != null && isSaving)
        {
            currentTruck.position = transform.position;
            currentTruck.rotation = transform.rotation;
        }
    }
}
