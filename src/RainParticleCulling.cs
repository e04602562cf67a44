/*
 * Every interval-th frame, shows the interior or the exterior rain particle system depending on
 * whether the camera switch is in driver mode, hiding the other by moving it to a layer no camera
 * renders. It then casts a ray 10 units straight up against mask; a hit counts as covered. When
 * covered, it hides the current particles, disables the truck's rain mask camera and puts
 * windshieldMaterial in the weather manager's pausedMaterialChanged; otherwise it undoes each of
 * these. The truck and its rain camera are fetched again whenever a truck is instantiated, and
 * OnDisable lifts the pause and re-enables the rain camera.
 */
using UnityEngine;
using Weather;

public class RainParticleCulling : MonoBehaviour
{
	public ParticleSystem exteriorPartSystem;
	public ParticleSystem interiorPartSystem;
	private ParticleSystem currentPartSystem;

	[Tooltip("Layer which is not rendered by any camera")]
	public string invisibleLayerName = "Invisible";
	private int invisibleLayer;
	private int defaultLayer;
	public int interval = 5;

	private Rigidbody truck;
	private CamSwitch swith;
	private int counter;

	public LayerMask mask;

	private Camera cam;
	private Rain_mask_cam rainCam;
	public Material windshieldMaterial;
	private WeatherManager manager;

	// Use this for initialization
	void Start ()
	{
		if (exteriorPartSystem != null){
			// The layer the exterior system starts on is the one visible systems are moved back to
			// later.
			defaultLayer = exteriorPartSystem.gameObject.layer;
		} else {
			defaultLayer = LayerMask.NameToLayer("Default");
		}
		AssignTruckRigibody();
		invisibleLayer = LayerMask.NameToLayer (invisibleLayerName);

		cam = Camera.main;

		if (swith == null) {
			swith = Camera.main.GetComponent<CamSwitch>();
		}

		manager = WeatherManager.GetInstance ();
	}

	void Update ()
	{
		counter++;
		// With interval 5, the checks run on every fifth frame; an interval of 1 or less runs them
		// on every frame.
		if (counter < interval)
		{
			return ;
		}
		counter = 0;
		// With only one system assigned, the exterior one is the one culled under cover.
		currentPartSystem = exteriorPartSystem;
		if (interiorPartSystem != null && exteriorPartSystem != null){
			if (IsCameraInterior())
			{
				exteriorPartSystem.gameObject.layer = invisibleLayer;
				interiorPartSystem.gameObject.layer = defaultLayer;
				currentPartSystem = interiorPartSystem;
			}
			else
			{
				interiorPartSystem.gameObject.layer = invisibleLayer;
				exteriorPartSystem.gameObject.layer = defaultLayer;
				currentPartSystem = exteriorPartSystem;
			}
		}

		Vector3 raycastPos = gameObject.transform.position;
		if (cam != null){
			raycastPos = cam.transform.position;
		} else if (truck != null){
			// Only the height is replaced, so x and z stay this object's own position.
			raycastPos.y = truck.position.y + 2f;
		}

		bool tunnel = Physics.Raycast (raycastPos, Vector3.up, 10f, mask.value, QueryTriggerInteraction.Ignore);

		if (tunnel){
			if (currentPartSystem != null && currentPartSystem.gameObject.layer != invisibleLayer) {
				currentPartSystem.gameObject.layer = invisibleLayer;
			}
			if (rainCam != null){
				rainCam.enabled = false;
			}
			if (manager != null && windshieldMaterial != null){
				manager.pausedMaterialChanged.Add(windshieldMaterial);
			}
		} else {
			if (currentPartSystem != null && currentPartSystem.gameObject.layer == invisibleLayer) {
				currentPartSystem.gameObject.layer = defaultLayer;
			}
			if (rainCam != null){
				rainCam.enabled = true;
			}
			if (manager != null && windshieldMaterial != null){
				manager.pausedMaterialChanged.Remove(windshieldMaterial);
			}
		}
	}

	bool IsCameraInterior ()
	{
		return swith.camMode == CamSwitch.CamMode.DRIVER;
	}

	void OnEnable()
	{
		GameEvents.OnTruckInstantiated += AssignTruckRigibody;
	}

	void OnDisable()
	{
		GameEvents.OnTruckInstantiated -= AssignTruckRigibody;

		if (manager != null && windshieldMaterial != null){
			manager.pausedMaterialChanged.Remove(windshieldMaterial);
		}
		if (rainCam != null){
			rainCam.enabled = true;
		}
	}

	void AssignTruckRigibody()
	{
		if (GameController.Instance.currentTruck != null){
			// Called at Start and on every truck spawn, so truck and rainCam follow the current
			// truck.
			truck = GameController.Instance.currentTruck.GetComponent<Rigidbody>();
			rainCam = truck.GetComponentInChildren<Rain_mask_cam>();
		}
	}
		
}
