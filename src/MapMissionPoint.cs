/*
 * A mission destination with several end parking spots. All spots start hidden. Choosing a parking
 * type hides them again; then, if the current mission delivers a trailer here, one spot of that
 * type is picked at random and activated. The map destination marker is moved above that spot and
 * a vehicle route is drawn from the truck to it. Completing the parking hides every spot.
 */
using System.Collections.Generic;
using UnityEngine;

public class MapMissionPoint : MonoBehaviour
{
    public MissionsPointObject missionPoint;
    public GameObject[] endMissionPoints;
    public ParkingGateTrigger[] gates;

    bool isActive = false;
    // Start is called before the first frame update
    void Start()
    {
        if (endMissionPoints.Length > 0)
        {
            foreach (GameObject point in endMissionPoints)
            {
                point.SetActive(false);
            }
        }
    }

    private void OnEnable()
    {
        GameEvents.OnParkingType += ParkingTypeSelected;
        GameEvents.OnParkingComplete += MissionCompleted;
    }
    private void OnDisable()
    {
        GameEvents.OnParkingType -= ParkingTypeSelected;
        GameEvents.OnParkingComplete -= MissionCompleted;
    }
    void ParkingTypeSelected(EndMissionPoint.TriggerActionTypes type)
    {
        // Every instance hides its spots first, so afterwards only the chosen spot at the current
        // destination is visible.
        foreach (GameObject point in endMissionPoints)
        {
            point.SetActive(false);
        }

        // Only the point that is the current mission's destination, with a trailer attached, picks
        // a spot.
        if (Jalnovio.Singleton<GameController>.Instance.currentProfile.currentMission != null && Jalnovio.Singleton<GameController>.Instance.currentProfile.currentMission.destination == this.missionPoint && Jalnovio.Singleton<GameController>.Instance.currentProfile.currentMission.trailer != null)
        {
            List<GameObject> frontPlaces = new List<GameObject>();
            List<GameObject> backPlaces = new List<GameObject>();

            if (type == EndMissionPoint.TriggerActionTypes.ENTERBACK)
            {
                for (int i = 0; i < endMissionPoints.Length; i++)
                {
                    if (endMissionPoints[i].GetComponent<EndMissionPoint>().actionType == EndMissionPoint.TriggerActionTypes.ENTERBACK)
                    {
                        backPlaces.Add(endMissionPoints[i]);
                    }
                }

                // At least one spot must have the ENTERBACK type. Random.Range with int bounds
                // excludes the upper one, so with three back spots the index is 0, 1 or 2.
                int index = Random.Range(0, backPlaces.Count);
                backPlaces[index].SetActive(true);
                backPlaces[index].GetComponent<EndMissionPoint>().selectedActionType = type;
                // The marker sits 10 units above the chosen spot.
                MapDestinationPoint.Instance.transform.position = new Vector3(backPlaces[index].transform.position.x, backPlaces[index].transform.position.y + 10, backPlaces[index].transform.position.z);
                MGNavigation.FindAndDrawPath(Jalnovio.Singleton<GameController>.Instance.currentTruck.transform.position, backPlaces[index].transform.position, 10, MGNavigation.NavigationDrawMode.VEHICLE, true);
            }
            else if (type == EndMissionPoint.TriggerActionTypes.ENTERFRONT)
            {
                for (int i = 0; i < endMissionPoints.Length; i++)
                {
                    if (endMissionPoints[i].GetComponent<EndMissionPoint>().actionType == EndMissionPoint.TriggerActionTypes.ENTERFRONT)
                    {
                        frontPlaces.Add(endMissionPoints[i]);
                    }
                }

                int index = Random.Range(0, frontPlaces.Count);
                frontPlaces[index].SetActive(true);
                frontPlaces[index].GetComponent<EndMissionPoint>().selectedActionType = type;
                MapDestinationPoint.Instance.transform.position = new Vector3(frontPlaces[index].transform.position.x, frontPlaces[index].transform.position.y + 10, frontPlaces[index].transform.position.z);
                MGNavigation.FindAndDrawPath(Jalnovio.Singleton<GameController>.Instance.currentTruck.transform.position, frontPlaces[index].transform.position, 10, MGNavigation.NavigationDrawMode.VEHICLE, true);
            }
        }
    }

    /// <summary>
    /// Hides all spots once parking is done, whatever the type.
    /// </summary>
    void MissionCompleted(EndMissionPoint.TriggerActionTypes type)
    {
        foreach (GameObject point in endMissionPoints)
        {
            point.SetActive(false);
        }
    }
}
