/*
 * Drives a crossing's traffic lights and reports the player for entering on red. Start initialises
 * every light, with only the first group getting true, and registers the crossing with the
 * scheduler; OnEnable and OnDisable also register and unregister it. Each ManagedUpdate moves the
 * light timer forward and cycles the group queue, but only while the player is within 1000 units.
 * The light objects are hidden when the player is farther away. On entering the crossing rectangle
 * it stores the light facing the player and whether that light was green, and on leaving it judges
 * the exit direction and may report a red-light violation.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MGAiCrossing : MonoBehaviour
{
    /// <summary>
    /// A group of lights that switch together; lightChangeTime is how long the group stays active
    /// before the queue moves on.
    /// </summary>
    [Serializable]
    public class TrafficLightGroup
    {
        public MGLights[] lights;
        public float lightChangeTime;
    }

    public bool changeLines;
    public List<MGAiRoad> connectedRoads;
    public List<MGAiCrossing> connectedCrossroads;

    public bool useTrafficLights;
    public TrafficLightGroup[] trafficLightQueue;

    /// <summary>
    /// Full width and depth of a rectangle centred on this transform, checked against the player's
    /// local x and z.
    /// </summary>
    public Vector2 size;

    public int iterations = 20;
    public float bakeAngle = 5f;

    public float laneConnectionRadius = 1f;

    public float speedLimit = 20f;

    public Transform debugStart;
    public Transform debugEnd;

    /// <summary>
    /// Index of the active group in trafficLightQueue; it wraps back to 0 after the last group.
    /// </summary>
    int mCurrentLightIndex;
    float mCurrentLightChangeTime;
    float mCurrentLightChangeTimer;
    GameObject mLightParentObject;
    /// <summary>
    /// mContainsTruck is true while the player is inside the rectangle; mEnteredOnRed records
    /// whether the chosen light was not green at entry.
    /// </summary>
    bool mContainsTruck;
    bool mEnteredOnRed;
    /// <summary>
    /// Forward vector of the light chosen on entry, used again on exit.
    /// </summary>
    Vector3 lightForward;

    void Start()
    {
        if(useTrafficLights)
        {
            for(int i = 0; i < trafficLightQueue.Length; i++)
            {
                for(int j = 0; j < trafficLightQueue[i].lights.Length; j++)
                {
                    if(trafficLightQueue[i].lights[j] != null)
                        trafficLightQueue[i].lights[j].Init(i == 0);
                }
            }

            // Uses the parent object of the first light in the first group as the root that is
            // shown and hidden, so that light must exist.
            mLightParentObject = trafficLightQueue[0].lights[0].transform.parent.gameObject;
            MGAiScheduler.LogAiCrossroad(this);
        }
    }

    void ChangeTrafficLights()
    {
        if(trafficLightQueue.Length == 0) return;

        // Calls ChangeLight on every light of the outgoing group first, then advances the index
        // and calls it again on the incoming group.
        for(int i = 0; i < trafficLightQueue[mCurrentLightIndex].lights.Length; i++)
        {
            if(trafficLightQueue[mCurrentLightIndex].lights[i] != null)
                trafficLightQueue[mCurrentLightIndex].lights[i].ChangeLight();
        }

        mCurrentLightIndex++;
        // With 3 groups the index goes from 2 to 3, which equals Length, so it wraps to 0.
        if(mCurrentLightIndex == trafficLightQueue.Length)
            mCurrentLightIndex = 0;

        mCurrentLightChangeTime = trafficLightQueue[mCurrentLightIndex].lightChangeTime;
        mCurrentLightChangeTimer = 0f;

        for(int i = 0; i < trafficLightQueue[mCurrentLightIndex].lights.Length; i++)
        {
            if(trafficLightQueue[mCurrentLightIndex].lights[i] != null)
                trafficLightQueue[mCurrentLightIndex].lights[i].ChangeLight();
        }
    }

    public void ManagedUpdate()
    {
        if(useTrafficLights)
        {
            // Light update
            var localPlayerPosition = VectorUtils.xz(transform.InverseTransformPoint(MGVehicleNavigator.vehiclePosition));
            if(localPlayerPosition.magnitude < 1000f)
            {
                if(!mLightParentObject.activeSelf)
                    mLightParentObject.SetActive(true);

                mCurrentLightChangeTimer += Time.deltaTime;
                // When the timer passes the active group's lightChangeTime, the group changes and
                // ChangeTrafficLights sets the timer back to 0.
                if(mCurrentLightChangeTimer > trafficLightQueue[mCurrentLightIndex].lightChangeTime)
                {
                    ChangeTrafficLights();
                }

                var halfSize = size * 0.5f;
                // Strict bounds: with size (20, 10) the player is inside only when |x| < 10 and
                // |z| < 5.
                bool insideCrossroad = localPlayerPosition.x > -halfSize.x && localPlayerPosition.x < halfSize.x &&
                    localPlayerPosition.y > -halfSize.y && localPlayerPosition.y < halfSize.y;

                if(!mContainsTruck)
                {
                    if(insideCrossroad)
                    {
                        mContainsTruck = true;
                        // Check if player is near any traffic light
                        // First find out best candidate, avoiding recalculations later on
                        float nearest = float.MaxValue;
                        MGLights nearestLight = null;
                        for(int i = 0; i < trafficLightQueue.Length; i++)
                        {
                            var trafficLightGroup = trafficLightQueue[i];
                            for(int j = 0; j < trafficLightGroup.lights.Length; j++)
                            {
                                if(trafficLightGroup.lights[j] == null)
                                    continue;
                                // The smallest dot product picks the light whose forward points
                                // most against the vehicle's forward, the one that faces the
                                // driver.
                                var val = Vector3.Dot(trafficLightGroup.lights[j].transform.forward, MGVehicleNavigator.vehicleForward);
                                if(val < nearest)
                                {
                                    nearest = val;
                                    nearestLight = trafficLightGroup.lights[j];
                                    lightForward = nearestLight.transform.forward;
                                }
                            }
                        }

                        if(!nearestLight.isGreen)
                            mEnteredOnRed = true;
                        else
                            mEnteredOnRed = false;
                    }
                }
                else if(!insideCrossroad)
                {
                    mContainsTruck = false;
                    if(mEnteredOnRed)
                    {
                        // Check if player went straight ahead or turned across the crossroad
                        var turnDir = Vector3.Cross(MGVehicleNavigator.vehicleForward, lightForward).y;
                        var lightToPlayerAngle = Vector3.Angle(MGVehicleNavigator.vehicleForward, lightForward);
                        if(lightToPlayerAngle > 165f || turnDir < 0f)
                        {
                            MGPoliceCar.ReportViolation(null, MGPoliceCar.ViolationType.RED_LIGHT);
                        }
                    }
                }
            }
            else if(mLightParentObject.activeSelf)
                mLightParentObject.SetActive(false);
        }
    }

    void OnEnable()
    {
        if(useTrafficLights)
            MGAiScheduler.LogAiCrossroad(this);
    }

    void OnDisable()
    {
        if(useTrafficLights)
            MGAiScheduler.LogOutAiCrossroad(this);
    }

}
