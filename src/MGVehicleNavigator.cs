/*
 * Drives navigation for the player's vehicle and publishes its position, forward direction and
 * velocity through static fields that other code reads, such as the police range check. Each frame
 * it runs the navigation update, refreshes those statics, pushes the truck direction and headlight
 * position to shaders, and autosaves every 30 seconds. Game and truck events, subscribed only
 * while enabled, start or stop route drawing.
 */
using Jalnovio;
using UnityEngine;

public class MGVehicleNavigator : MonoBehaviour, IRoadVehicle
{
	// GLOBALS
	public static Vector3 vehiclePosition, vehicleForward, vehicleVelocity;

	// COMPONENTS
	public MGAiLane currentLane;
	private Rigidbody mRigidbody;
	private Vehicle mVehicle;

	// DEBUG
	public Transform debugDestination;

	// PRIVATE VALUES
	private float autosaveTimer;
	
	/// <summary>
	/// Seeds the static fields so that readers see valid values before the first Update.
	/// </summary>
	private void Awake()
	{
		mRigidbody = GetComponent<Rigidbody> ();
		mVehicle = GetComponent<Vehicle> ();

		vehiclePosition = transform.position;
		vehicleForward = transform.forward;
		vehicleVelocity = mRigidbody.velocity;
	}

	private void Update()
	{
		// Runs before the statics are refreshed, so during this call GetPosition, GetForward and
		// GetVelocity return the previous frame's values.
		MGNavigation.NavigationUpdate (this);

		vehiclePosition = transform.position;
		vehicleForward = transform.forward;
		vehicleVelocity = mRigidbody.velocity;

		// SETUP GLOBAL PROPERTIES
		Shader.SetGlobalVector ("_Truck_Dir", new Vector4 (vehicleForward.x, vehicleForward.y, vehicleForward.z, 1));

		// _Truck_Pos comes from the low-beam transform rather than the vehicle root, and both
		// shader vectors use w = 1.
		Vector3 lowBeamPosition = mVehicle.truckLowBeam.transform.position;

		Shader.SetGlobalVector ("_Truck_Pos", new Vector4 (lowBeamPosition.x, lowBeamPosition.y, lowBeamPosition.z, 1));
		
		// AUTOSAVE EVERY 30 SECS
		
		autosaveTimer += Time.deltaTime;
		
		// The timer resets to zero rather than subtracting 30, so any overshoot is dropped and
		// each interval runs slightly past 30 seconds.
		if (autosaveTimer > 30f)
		{
			Profiles.GetInstance().SaveProfile(GameController.Instance.currentProfile, Profiles.SaveType.AUTOSAVE);
			
			autosaveTimer = 0f;
		}
	}

	/// <summary>
	/// Each subscription here has a matching removal in OnDisable; keep them paired so a disabled
	/// navigator receives none of these events.
	/// </summary>
	private void OnEnable()
	{
		GameEvents.OnMissionSelected += OnMissionSelected;
		GameEvents.OnCancelJob += CancelJob;
		GameEvents.OnMissionExpired += DisableNavigation;
		
		TruckEvents.OnConnectTrailer += OnTrailerConnected;
		TruckEvents.OnMissionAccepted += OnMissionAccepted;
	}
	
	private void OnDisable()
	{
		GameEvents.OnMissionSelected -= OnMissionSelected;
		GameEvents.OnCancelJob -= CancelJob;
		GameEvents.OnMissionExpired -= DisableNavigation;
		
		TruckEvents.OnConnectTrailer -= OnTrailerConnected;
		TruckEvents.OnMissionAccepted -= OnMissionAccepted;
	}

	private void OnMissionSelected(MissionDataObject data)
	{
		// Routes to the map source point flattened to y = 0, using the vehicle draw mode for both
		// views.
		Vector3 destination = MapSourcePoint.Instance.transform.position;
		
		destination.y = 0;
		
		MGNavigation.FindAndDrawPath(transform.position, destination, 10f, MGNavigation.NavigationDrawMode.VEHICLE, true);
		MGNavigation.SwitchView(MGNavigation.NavigationDrawMode.VEHICLE, MGNavigation.NavigationDrawMode.VEHICLE);
	}
	
	private void OnMissionAccepted()
	{
		MGNavigation.FindAndDrawPath(transform.position, GameController.Instance.currentProfile.currentMission.missionPoint.trailerSpawnPosition, 10, MGNavigation.NavigationDrawMode.VEHICLE, true);
	}
	
	private void OnParkingTypeChosen(EndMissionPoint.TriggerActionTypes type)
	{
		MGNavigation.Disable();
	}
	
	private void CancelJob(bool withPenalty = false)
	{
		DisableNavigation();
	}
	
	private void DisableNavigation()
	{
		MGNavigation.Disable();
	}
	
	private void OnTrailerConnected()
	{
		MGNavigation.FindAndDrawPath(transform.position, 10f);
	}

	public float GetMaxSpeed ()
	{
		return mVehicle.carCtrl.maxSpeed;
	}

	/// <summary>
	/// Speed is the magnitude of the cached static velocity, not a fresh Rigidbody read.
	/// </summary>
	public float GetSpeed ()
	{
		return vehicleVelocity.magnitude;
	}
	
	/// <summary>
	/// This and the following IRoadVehicle members return fixed values, marking this as the
	/// always-active player vehicle that never steers, waits, overtakes or changes lanes through
	/// this interface.
	/// </summary>
	public float GetSteer ()
	{
		return 0f;
	}

	public bool IsWaiting ()
	{
		return false;
	}
	
	public void RequestLaneChange ()
	{
		
	}

	public Vector3 GetPosition ()
	{
		return vehiclePosition;
	}

	public Vector3 GetForward ()
	{
		return vehicleForward;
	}

	public Vector3 GetVelocity ()
	{
		return vehicleVelocity;
	}

	public bool IsOvertakingVehicle ()
	{
		return false;
	}

	public MGAiLane GetCurrentLane ()
	{
		return currentLane;
	}

	public bool GetIsActive ()
	{
		return true;
	}

	public bool IsPlayer()
	{
		return true;
	}
}
