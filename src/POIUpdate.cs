/*
 * Controls the map's point-of-interest icons for two camera modes. Start reads the icon arrays
 * from the POI component on poi and finds the GasStations, Motels and Workshops children, so
 * SwitchMode and Update must not run before it. In Ride mode the icons use the ride scale, all
 * groups are shown and the icons turn with the truck's heading. In SelectJob mode they use a fixed
 * rotation and scale and all groups are hidden. The O key cycles which groups are shown.
 */
using UnityEngine;
using Jalnovio;

public class POIUpdate : MonoBehaviour 
{
    public enum IconFilter
    {
        All,
        GasStations,
        Motels,
        Workshops,
        None
    }

    public GameObject poi;
    public IconFilter iconFilter = IconFilter.None;

    private GameObject[] gasStations;
    private GameObject[] motels;
    private GameObject[] workshops;

    private GameObject gasStationsParent;
    private GameObject motelsParent;
    private GameObject workshopsParent;

    private Vehicle currentTruck;

    public float ridePOIIconScale;
    public float selectJobPOIIconScale;

    /// <summary>
    /// Cycling stops before None, so the O key only reaches the first four IconFilter values.
    /// </summary>
    private int iconFilterLength = 4; // number of filters

    public UICamera.CameraMode cameraMode;

    private int frameCounter;
    
	// Use this for initialization
	void Start () 
    {
        gasStations = poi.GetComponent<POI>().gasStations;
        motels = poi.GetComponent<POI>().motels;
        workshops = poi.GetComponent<POI>().workshops;

        gasStationsParent = poi.transform.FindChild("GasStations").gameObject;
        motelsParent = poi.transform.FindChild("Motels").gameObject;
        workshopsParent = poi.transform.FindChild("Workshops").gameObject;
	}

    public void SwitchMode(UICamera.CameraMode mode)
    {
        cameraMode = mode;

        switch(mode)
        {
            case UICamera.CameraMode.Ride:
                RideMode();
                break;
            case UICamera.CameraMode.SelectJob:
                SelectJobMode();
                break;
        }
    }

	void Update () 
    {
        if (Input.GetKeyDown (KeyCode.O))
        {
            iconFilter++;

            // From Workshops, 3 + 1 = 4 reaches the limit and wraps to All. From the default None,
            // the increment gives 5, which also wraps to All.
            if ((int)iconFilter >= iconFilterLength)
            {
                iconFilter = IconFilter.All;
            }

            ShowIcons(iconFilter);
        }
        
        if(cameraMode == UICamera.CameraMode.Ride)
        {
            // The post-increment compares the old value, so counts 0 to 5 pass and rotation runs
            // on every sixth frame.
            if(frameCounter++ > 4)
            {
                frameCounter = 0;

                // The truck is cached once, the first time GameController has one, so a later
                // change of truck is not followed.
                if(currentTruck == null && GameController.Instance.currentTruck != null)
                {
                    currentTruck = GameController.Instance.currentTruck;
                }

                if(currentTruck != null)
                {
                    // X stays at 90 while Y copies the truck's yaw, so the icons turn with the
                    // vehicle.
                    Vector3 angle = new Vector3(90f, currentTruck.transform.eulerAngles.y, 0);

                    RotateIcons(gasStations, angle);
                    RotateIcons(motels, angle);
                    RotateIcons(workshops, angle);
                }
            }
        }
    }

    void SelectJobMode()
    {
        Vector3 angle = new Vector3(90f, 0f, 180f);

        RotateIcons(gasStations, angle);
        RotateIcons(motels, angle);
        RotateIcons(workshops, angle);

        RescaleIcons(gasStations, selectJobPOIIconScale);
        RescaleIcons(motels, selectJobPOIIconScale);
        RescaleIcons(workshops, selectJobPOIIconScale);

        // None leaves every group hidden, since ShowIcons deactivates all three parents before
        // enabling any.
        ShowIcons(IconFilter.None);
    }

    void RideMode()
    {
        RescaleIcons(gasStations, ridePOIIconScale);
        RescaleIcons(motels, ridePOIIconScale);
        RescaleIcons(workshops, ridePOIIconScale);

        ShowIcons(IconFilter.All);
    }

    void ShowIcons(IconFilter iconType)
    {
        gasStationsParent.SetActive(false);
        motelsParent.SetActive(false);
        workshopsParent.SetActive(false);
        
        if( iconType == IconFilter.GasStations || iconType == IconFilter.All)
        {
            gasStationsParent.SetActive(true);
        }
        if(iconType == IconFilter.Motels || iconType == IconFilter.All)
        {
            motelsParent.SetActive(true);
        }
        if(iconType == IconFilter.Workshops || iconType == IconFilter.All)
        {
            workshopsParent.SetActive(true);
        }

    }

    void RescaleIcons(GameObject[] icons, float scale)
    {
        foreach(GameObject icon in icons)
        {
            icon.transform.localScale = new Vector3(scale, scale, scale);
        }
    }

    void RotateIcons(GameObject[] icons, Vector3 angle)
    {
        for(int i = 0; i < icons.Length; i++)
        {
            icons[i].transform.eulerAngles = angle;
        }
    }

}
