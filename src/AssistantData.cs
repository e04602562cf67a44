/*
 * Serializable record of one hired assistant: id, name, wage, status, current city, assigned
 * mission and the index of the truck it uses. InitCity and ChangeCityToMissionTarget set
 * currentCityID through the GameController's city lookup. FreeTruck takes the current profile's
 * truck at index truckId, moves it to the job destination's trailer spawn pose and marks it
 * available again.
 */
using System;
using UnityEngine;
using Jalnovio;

[Serializable]
public class AssistantData
{
    public enum AssistantStatus {
        FREE,
        ON_TOUR,
        REST,
        CANCELED
    }

    public int assistantId;

    public string assistantName;

    public bool isFake;

    public string facebookId;

    public int wage;

    public int currentCityID; 

    public MissionDataObject job; 

    public AssistantStatus status;

    public int availabilityTime;

    public int lastRest;

    public int truckId; 

    public AssistantData()
    {
        // A new assistant starts with an empty mission object, so job is not null right after
        // construction.
        job = new MissionDataObject();
    }

    public AssistantData(AssistantData other) {
        
    }

    public void InitCity () {
        if (Singleton<GameController>.Instance != null) {
            if (Singleton<GameController>.Instance.currentTruck != null) {
                // With an active truck the city is the one GetIndexOfCity returns for the truck's
                // world position; without a truck a random index in [0, citiesList.Count) is used,
                // and 0 when no GameController exists.
                currentCityID = Singleton<GameController>.Instance.GetIndexOfCity(Singleton<GameController>.Instance.currentTruck.transform.position);
            } else {
                currentCityID = UnityEngine.Random.Range(0, Singleton<GameController>.Instance.citiesList.Count);
            }
        } else {
            currentCityID = 0;
        }
    }

    public void ChangeCityToMissionTarget () {
        if (job != null && job.destination != null && job.destination.city != null) {
            int ind = Singleton<GameController>.Instance.GetIndexOfCity(job.destination.city);
            // A negative index from GetIndexOfCity is turned into 0, so currentCityID never
            // becomes negative here.
            currentCityID = ind < 0 ? 0 : ind;
        }
    }

    public void FreeTruck()  {
        // truckId is used as a position in the current profile's trucks list, not searched for as
        // an id.
        TruckData td = Singleton<GameController>.Instance.currentProfile.trucks[truckId];
        if (td != null) {
            if (job != null && job.destination != null) {
                // Without a job destination the truck keeps its old pose, but it is still made
                // available below.
                td.position = job.destination.trailerSpawnPosition;
                td.rotation = job.destination.trailerSpawnRotation;
            }
            td.isAvailable = true;
        }
    }
}
