using System.Collections.Generic;
using UnityEngine;
using FluffyUnderware.Curvy;
using System.Threading;

#if UNITY_EDITOR
using UnityEditor;
#endif



public class MGAiLane : MonoBehaviour
{
    [System.Serializable]
    public class SpeedLimitOverride
    {
        public float startTF;
        public float endTF;
        public float speedLimit;

        public SpeedLimitOverride(float startTF, float endTF, float speedLimit)
        {
            this.startTF = startTF;
            this.endTF = endTF;
            this.speedLimit = speedLimit;
        }
    }
    
    public List<SpeedLimitOverride> speedLimitOverrides;

    public List<MGAiLane> connectedLanes;
    
    public bool isAiEnabled = true;
    public bool isNavigationEnabled = true;

    public float speedLimit;

    public int laneIndex;
    public CurvySpline spline;
    public MGLinearSpline linearSpline;

    int nextLaneIndex = -1;

    float mAccessLength;
    public float AccessLength
    {
        get { return mAccessLength; }
        set
        {
            mAccessLength = value;
            if(AccessLength < 1f)
            {
                MGAiScheduler.LogAiLane(this);
            }
            else if(!IsCarOnCrossroad)
            {
                MGAiScheduler.LogOutAiLane(this);
            }
        }
    }

    #region "Node Data"

    public MGAIRoadway parentRoadway;
    bool mIsStateDetermined;
    bool mIsLeft;
    MGAiLane mLeftLane;
    MGAiLane mRightLane;

    void DetermineState() // This whole shenanigans is to avoid calculations in the middle of the race,
    // also lane indexing doesnt guarantee correct calculations, e.g. a highway with 4 lanes
    {
        if (parentRoadway == null || parentRoadway.laneCount < 2)
        {
            mIsLeft = false;
            mIsStateDetermined = true;
            return;
        }

        // A 90 degree rotation around the side direction of the lane can give us the to tell us if the vector is left or right of the highway
        var normRight = Quaternion.AngleAxis(90, Vector3.up) * linearSpline.GetTangent(0.5f);
        var thisCenter = linearSpline.Interpolate(0.5f);

        mIsLeft = true;

        float smallest = float.MaxValue;
        float biggest = float.MinValue;
        for (int i = 0; i < parentRoadway.laneCount; i++)
        {
            if (i == laneIndex)
                continue;
            var pos = parentRoadway.lanes[i].linearSpline.Interpolate(0.5f);
            var check = Vector3.Dot(normRight, pos - thisCenter);
            if (check < 0)
            {
                // It is right
                mIsLeft = false;
                if (check > biggest)
                {
                    biggest = check;
                    mLeftLane = parentRoadway.lanes[i];
                }
            }
            else
            {
                // it is left
                if (check < smallest)
                {
                    smallest = check;
                    mRightLane = parentRoadway.lanes[i];
                }
            }
        }

        mIsStateDetermined = true;
    }

    public bool IsLeft
    {
        get
        {
            if (!mIsStateDetermined)
                DetermineState();
            return mIsLeft;
        }
    }

    public MGAiLane LeftLane
    {
        get
        {
            if (!mIsStateDetermined)
                DetermineState();
            return mLeftLane;
        }
    }

    public MGAiLane RightLane
    {
        get
        {
            if (!mIsStateDetermined)
                DetermineState();
            return mRightLane;
        }
    }

    #endregion

    [HideInInspector]
    public List<IRoadVehicle> mVehOnCrossroad = new List<IRoadVehicle>();
    public bool IsCarOnCrossroad
    {
        get { return mVehOnCrossroad.Count > 0 && !LockedByLights; }
    }

    public Vector3 Center
    {
        get
        {
            if(linearSpline != null && linearSpline.mControlPoints != null && linearSpline.mControlPoints.Count > 0)
            {
                return linearSpline.InterpolateByDistance(linearSpline.Length * 0.5f);
            }

            return spline == null ? Vector3.zero : spline.transform.TransformPoint( spline.InterpolateByDistance(spline.Length * 0.5f) );
        }
    }

    public Vector3 Beginning
    {
        get
        {
            if(linearSpline != null && linearSpline.mControlPoints != null && linearSpline.mControlPoints.Count > 0)
            {
                return linearSpline.Interpolate(0f);
            }

            return spline == null ? Vector3.zero : spline.transform.TransformPoint( spline.Interpolate(0f) );
        }
    }

    public Vector3 End
    {
        get
        {
            if(linearSpline != null && linearSpline.mControlPoints != null && linearSpline.mControlPoints.Count > 0)
            {
                return linearSpline.Interpolate(1f);
            }

            return spline == null ? Vector3.zero : spline.transform.TransformPoint( spline.Interpolate(1f) );
        }
    }

    public List<MGAiLane> primaryLanes;

    [Range(0f, 1f)]
    public float stoppingPointTf;

    public bool hasThroughputLimit;
    [Range(0f, 1f)]
    public float minTfToBlock = 0.25f;
    [Range(0f, 1f)]
    public float minTfToUnlock = 0.75f;
    public float minTimeBetweenCars = 8f;
    float mTimeStamp = float.MinValue;

    public bool HasValidConnections
    {
        get 
        {
            for (int i = 0; i < connectedLanes.Count; i++)
            {
                if (connectedLanes[i] != null && connectedLanes[i].isAiEnabled)
                {
                    return true;
                }
            }

            return false; 
        }
    }

    public float SpeedLimit(float distance)
    {
        return SpeedLimitByTF( linearSpline.DistanceToTF(distance) );
    }    

    public float SpeedLimitByTF(float tf)
    {
        for (int i = 0; i < speedLimitOverrides.Count; i++)
        {
            var over = speedLimitOverrides[i];
            if (tf < over.endTF && tf > over.startTF)
                return over.speedLimit * 0.2777778f;
        }
        return speedLimit * 0.2777778f;
    }

    public bool LockedByLights { get; set; }

    List<MGAiCar> mCarsOnLane = new List<MGAiCar>();
    public List<MGAiCar> CarsOnLane
    {
        get { return mCarsOnLane; }
    }

    MGAiCar mBypassingCar;
    bool mBypassLock;
    float mDeadlockTimer;

    public bool slowDownBeforeCrossroad = true;

    public void AddVehicleToCrossroad(IRoadVehicle veh)
    {
        lock(mVehOnCrossroad)
        {
            if(!mVehOnCrossroad.Contains(veh))
            {
                mVehOnCrossroad.Add(veh);
                MGAiScheduler.LogAiLane(this);
            }
        }
    }

    public void RemoveVehicleFromCrossroad(IRoadVehicle veh)
    {
        lock(mVehOnCrossroad)
        {
            mVehOnCrossroad.Remove(veh);
        }
        if(!IsCarOnCrossroad)
            MGAiScheduler.LogOutAiLane(this);
    }

    public virtual void SetNextPoint(MGAiCar aiCar, float deltaTime)
    {
        if(linearSpline == null) return;

        float dist = aiCar.CurrentLaneDistance;
        float setWaypointDist = Mathf.Max(aiCar.minWaypointDistance, (aiCar.IsOvertaking || aiCar.IsEndingOvertake) ? Mathf.Max(1.5f * aiCar.GetSpeed(), 14f) : aiCar.Speed * 0.5f);
        var oldDist = dist;
        dist += aiCar.IsKinematic && !aiCar.IsOvertaking && !aiCar.IsEndingOvertake ? 4f : Mathf.Max(setWaypointDist, aiCar.minWaypointDistance);

        var lerpFactor = linearSpline.DistanceToTF(dist);
        aiCar.CurrentSpeedLimit = SpeedLimit(dist);

        if(lerpFactor > minTfToBlock && lerpFactor < minTfToUnlock)
        {
            AddVehicleToCrossroad(aiCar);
        }
        else
        {
            RemoveVehicleFromCrossroad(aiCar);
            if(lerpFactor > minTfToUnlock && mBypassingCar == aiCar)
                mBypassingCar = null;
        }

        AccessLength = HasValidConnections ? 1f : linearSpline.DistanceToTF(linearSpline.Length - 20f);
        if(LockedByLights)
            AccessLength = stoppingPointTf;

        if(primaryLanes != null && primaryLanes.Count > 0)
        {
            for(int i = 0; i < primaryLanes.Count; i++)
            {
                if(primaryLanes[i] != null && primaryLanes[i].IsCarOnCrossroad && !primaryLanes[i].LockedByLights)
                {
                    AccessLength = stoppingPointTf;
                    break;
                }
            }
        }

        float minDist = linearSpline.TFToDistance(minTfToBlock);
        float maxDist = linearSpline.TFToDistance(minTfToUnlock);

        Vector3 stoppingPos = linearSpline.Interpolate(AccessLength);
        float stoppingPosDiff = Vector3.Dot(aiCar.GetPosition() - stoppingPos, aiCar.GetForward());
        if(dist < linearSpline.Length)
        {
            if(lerpFactor <= AccessLength || stoppingPosDiff > aiCar.minWaypointDistance || mBypassLock || aiCar == mBypassingCar)
            {
                if(mBypassLock)
                {
                    mBypassingCar = aiCar;
                    mBypassLock = false;
                }

                var targetPosition = aiCar.CurrentLane.linearSpline.InterpolateByDistance(dist);// Check if we need to jump lanes
                Vector3 secondTarget;
                bool useSecondTarget = true;

                float secondTargetDist = dist + setWaypointDist;
                if(secondTargetDist < aiCar.CurrentLane.linearSpline.Length)
                {
                    secondTarget = aiCar.CurrentLane.linearSpline.InterpolateByDistance(dist + setWaypointDist);
                }
                else
                {
                    if(aiCar.CurrentLane.connectedLanes.Count > 0)
                    {
                        nextLaneIndex = (int)MGAiScheduler.GetTime() % connectedLanes.Count;

                        int tries = 0;
                        MGAiLane nextLane = connectedLanes[nextLaneIndex];
                        while((nextLane == null ||
                            !nextLane.isAiEnabled ||
                            !nextLane.HasValidConnections ||
                            (aiCar.HasTrailer && (nextLane.parentRoadway == null || nextLane.parentRoadway.bidirectional)) ||
                            (nextLane.hasThroughputLimit && MGAiScheduler.GetTime() - nextLane.mTimeStamp < minTimeBetweenCars)) && tries < 10)
                        {
                            nextLaneIndex++;
                            if(nextLaneIndex > connectedLanes.Count - 1)
                                nextLaneIndex = 0;
                            nextLane = connectedLanes[nextLaneIndex];
                            tries++;
                        }

                        if(nextLane != null)
                        {
                            MGLinearSpline nextLaneSpline = nextLane.linearSpline;
                            if(nextLaneSpline == null)
                            {
                                secondTarget = Vector3.zero;
                                useSecondTarget = false;
                            }
                            else
                            {
                                var distOverLane = secondTargetDist - aiCar.CurrentLane.linearSpline.Length;
                                var nextLaneTF = nextLaneSpline.DistanceToTF(distOverLane);
                                secondTarget = nextLaneSpline.InterpolateByDistance(distOverLane);
                                if(nextLaneTF > nextLane.minTfToBlock && nextLaneTF < nextLane.minTfToUnlock)
                                {
                                    nextLane.AddVehicleToCrossroad(aiCar);
                                }
                            }
                        }
                        else
                        {
                            secondTarget = Vector3.zero;
                            useSecondTarget = false;
                        }
                    }
                    else
                    {
                        secondTarget = Vector3.zero;
                        useSecondTarget = false;
                    }
                }

                if(aiCar.IsOvertaking)
                {
                    if(parentRoadway != null)
                    {
                        // Current target
                        Vector3 tangent = linearSpline.GetTangent(lerpFactor);
                        var sign = IsLeft ? 1 : -1;
                        Quaternion quat = Quaternion.AngleAxis(sign * 90, aiCar.GetUp());
                        targetPosition += quat * tangent * (parentRoadway.laneSeparation);

                        // Second target
                        tangent = linearSpline.GetTangentByDistance(dist + setWaypointDist);
                        secondTarget += quat * tangent * (parentRoadway.laneSeparation);
                    }
                    else
                    {
                        aiCar.IsOvertaking = false;
                    }
                }

                aiCar.SetWaypoint(targetPosition, secondTarget, useSecondTarget);

                aiCar.LaneAccessDenied = false;
            }
            else
            {
                Vector3 accessLimitPos = linearSpline.Interpolate(AccessLength);

                if(Vector3.Distance(accessLimitPos, aiCar.GetPosition()) > 1.5f)
                {
                    dist = linearSpline.TFToDistance(AccessLength);
                    aiCar.SetWaypoint(accessLimitPos, Vector3.zero, false);
                }
                else
                {
                    aiCar.LaneAccessDenied = true;
                    // Dont move
                    dist = linearSpline.TFToDistance(AccessLength);
                }
            }

            if(!mCarsOnLane.Contains(aiCar))
                mCarsOnLane.Add(aiCar);
        }
        else
        {
            float newDist = dist - linearSpline.Length;

            aiCar.CurrentLane.RemoveVehicleFromCrossroad(aiCar);

            if(connectedLanes.Count > 0)
            {
                if(nextLaneIndex > -1)
                {
                    if(nextLaneIndex < connectedLanes.Count)
                        aiCar.CurrentLane = connectedLanes[nextLaneIndex];
                    else
                        dist = oldDist;

                    nextLaneIndex = -1;
                }
                else
                {
                    // Select a new lane at random
                    int tries = 0;
                    int nextLaneIndex = (int)MGAiScheduler.GetTime() % connectedLanes.Count;

                    if(nextLaneIndex < connectedLanes.Count)
                    {
                        MGAiLane lane = connectedLanes[nextLaneIndex];
                        while((lane == null ||
                            !lane.isAiEnabled ||
                            !lane.HasValidConnections ||
                            (aiCar.hasTrailer && (lane.parentRoadway == null || lane.parentRoadway.bidirectional)) ||
                            (lane.hasThroughputLimit && MGAiScheduler.GetTime() - lane.mTimeStamp < minTimeBetweenCars)) && tries < 10)
                        {
                            nextLaneIndex++;
                            if(nextLaneIndex > connectedLanes.Count - 1)
                                nextLaneIndex = 0;

                            lane = connectedLanes[nextLaneIndex];
                            tries++;
                        }

                        aiCar.CurrentLane = lane;
                    }
                    else
                    {
                        dist = oldDist;
                    }

                }

                if(aiCar.CurrentLane != null && aiCar.CurrentLane != this)
                {
                    if(aiCar.CurrentLane.hasThroughputLimit)
                    {
                        aiCar.CurrentLane.mTimeStamp = MGAiScheduler.GetTime();
                    }

                    if(mBypassingCar == aiCar)
                        mBypassingCar = null;
                    dist = newDist;
                }
                

                mCarsOnLane.Remove(aiCar);
            }
        }

        aiCar.PreviousLaneDist = oldDist;
        aiCar.CurrentLaneDistance = dist;
    }

    public void LogOutCar(MGAiCar aiCar)
    {
        mCarsOnLane.Remove(aiCar);
    }

    // Resolve dead loops
    void CheckAndResolveDeadlock(MGAiLane callingLane, int recurrencyDepth = 0)
    {
        mDeadlockTimer = 0f;
        if(recurrencyDepth > 8) return;

        if(!mBypassLock && AccessLength < 1f && !LockedByLights)
        {
            for(int i = 0; i < primaryLanes.Count; i++)
            {
                var lane = primaryLanes[i];
                if(lane != null)
                {
                    if(lane == callingLane)
                    {
                        mBypassLock = true;
                        return;
                    }
                    else if(lane.AccessLength < 1f)
                        lane.CheckAndResolveDeadlock(callingLane, recurrencyDepth + 1);
                }
            }
        }
    }

    void Start()
    {
        AccessLength = 1f;

        if(linearSpline.mControlPoints.Count > 0)
        {
            if(isAiEnabled && HasValidConnections && !hasThroughputLimit)
            {
                if((linearSpline.Length > 10f && parentRoadway != null) || linearSpline.Length > 45f)
                    MGAiSpawnZone.LogLane(this);
            }

            if(isNavigationEnabled) 
                MGNavigation.LogLane(this);
        }
    }

    public void ManagedUpdate(float deltaTime)
    {
        if(AccessLength < 1f)
        {
            mDeadlockTimer += deltaTime;
            if(mDeadlockTimer > 6f)
            {
                CheckAndResolveDeadlock(this);
            }
        }
        else
            mDeadlockTimer = 0f;

        if(Monitor.TryEnter(mVehOnCrossroad))
        {
            try 
            {
                for(int i = mVehOnCrossroad.Count - 1; i > -1; --i)
                {
                    var v = mVehOnCrossroad[i];
                    if(v == null || v.GetCurrentLane() != this || !v.GetIsActive())
                        mVehOnCrossroad.RemoveAt(i);
                }
            }
            finally
            {
                Monitor.Exit(mVehOnCrossroad);
            }
        }

    }
}
