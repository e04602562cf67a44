/*
 * Holds the point-of-interest objects. On start it registers the position of each motel and
 * workshop, but not the gas stations, as a navigation reset point.
 */
using UnityEngine;
using Jalnovio;

public class POI : MonoBehaviour 
{
    public GameObject[] gasStations;
    public GameObject[] motels;
    public GameObject[] workshops;

    void Start()
    {
        //Add points for respawn
        LogPoints(motels);
        LogPoints(workshops);
    }

    void LogPoints(GameObject[] objects)
    {
        for(int i = 0; i < objects.Length; i++)
        {
            MGNavigation.AddResetPoint(objects[i].transform.position);
        }
    }
}
