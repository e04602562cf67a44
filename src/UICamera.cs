/*
 * Positions a scene camera: in Ride mode it follows the current truck from above every LateUpdate
 * and turns with its heading; SwitchMode to SelectJob places it once at the job-selection pose,
 * and it stops following.
 */
using UnityEngine;

public class UICamera : MonoBehaviour
{
    public enum CameraMode { Ride, SelectJob }

    public static UICamera Instance;

    public Camera cameraObject;
    public CameraMode mode = CameraMode.Ride;
    public UICameraSettings rideSettings;
    public UICameraSettings selectJobSettings;

    void Awake()
    {
        Instance = this;
        if (cameraObject == null)
        {
            cameraObject = GetComponent<Camera>();
        }
    }

    void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    public void SwitchMode(CameraMode newMode)
    {
        mode = newMode;
        if (mode == CameraMode.SelectJob && selectJobSettings != null)
        {
            transform.position = selectJobSettings.position;
            transform.eulerAngles = selectJobSettings.rotation;
        }
        // Calling LateUpdate directly applies the ride pose at once instead of a frame later; in
        // SelectJob mode it returns straight away.
        LateUpdate();
    }

    void LateUpdate()
    {
        if (mode != CameraMode.Ride)
        {
            return;
        }
        Vehicle truck = GameController.Instance.currentTruck;
        if (truck == null)
        {
            return;
        }
        // Without ride settings the camera sits 150 units above the truck.
        Vector3 offset = rideSettings != null ? rideSettings.position : new Vector3(0f, 150f, 0f);
        Vector3 rotation = rideSettings != null ? rideSettings.rotation : Vector3.zero;
        transform.position = truck.transform.position + offset;
        // An X angle of 90 points the camera straight down before the settings' tilt is added; yaw
        // follows the truck's yaw.
        transform.eulerAngles = new Vector3(90f + rotation.x, truck.transform.eulerAngles.y + rotation.y, rotation.z);
    }
}
