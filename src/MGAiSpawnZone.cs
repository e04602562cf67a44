/*
 * Spawns and despawns pooled AI cars on lanes inside a rectangle around this zone, away from the
 * camera's view. Each zone adds itself to a static list in Awake, and LogLane gives a lane to
 * every zone whose spawn rectangle holds the lane centre. CheckActivation turns a zone on while
 * the main camera is inside its boundary rectangle. SpawnUpdate and DespawnUpdate each act at most
 * once per timeStep, taking cars from MGAIPoolManager and returning them to it. Spawning rejects
 * points that are ungrounded, visible, near the camera or crowded; despawning returns far, unseen
 * or inactive cars, at most two per pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MGAiSpawnZone : MonoBehaviour
{
    public static List<MGAiSpawnZone> spawnZones = new List<MGAiSpawnZone>();

    public LayerMask collisionCheckLayers;
    public LayerMask occlusionCheckLayers;
    public LayerMask groundLayers;
    public bool showGizmos;

    public Vector2 boundarySize = new Vector2(100f, 100f);
    public Vector2 spawnSize = new Vector2(100f, 100f);
    public int maxCarCount = 10;

    public float despawnDistance = 100f;
    public float minSpawnDistance = 15f;
    public float unconditionalSpawnDist = 400f;
    public float unconditionalDespawnDist = 650f;
    public float timeStep = 0.1f;
    public float yPosition = 0.14f;

    public bool isCity;

    [Range(0f, 180f)]
    public float minCameraToSpawnPointAngle = 80f;

    private bool mIsActive;
    private Camera mCam;

    private List<MGAiLane> mLanes = new List<MGAiLane>();
    private List<MGAiCar> mSpawnedVehicles = new List<MGAiCar>();

    private MGAiLane lane;
    private float distance;
    private MGAiCar veh;
    private float spawnTimer, despawnTimer;

    public bool IsActive { get { return mIsActive; } }

    void Awake()
    {
        spawnZones.Add(this);
    }

    /// <summary>
    /// Works in the zone's local x and z, so the rectangle follows the zone's rotation and scale.
    /// The size is the full extent: (100, 100) accepts local x and z strictly between -50 and 50.
    /// </summary>
    public bool Contains(Vector3 pos, Vector2 size)
    {
        var local = new Vector2(transform.InverseTransformPoint(pos).x, transform.InverseTransformPoint(pos).z);
        return local.x > -0.5f * size.x && local.x < 0.5f * size.x && local.y > -0.5f * size.y && local.y < 0.5f * size.y;
    }

    /// <summary>
    /// The target is raised 3 units. It counts as occluded only if all three rays hit an
    /// occlusionCheckLayers collider: one from the camera, one 3 units to its right and one 3 units
    /// to its left. Any clear ray means visible.
    /// </summary>
    bool IsOccluded(Transform camTrans, Vector3 position)
    {
        position += Vector3.up * 3f;

        var origin = camTrans.position;
        var vector = position - origin;
        var direction = vector.normalized;

        if (Physics.Raycast(origin, direction, vector.magnitude, occlusionCheckLayers, QueryTriggerInteraction.Ignore))
        {
            origin = camTrans.position + 3f * camTrans.right;
            vector = position - origin;
            direction = vector.normalized;

            if (Physics.Raycast(origin, direction, vector.magnitude, occlusionCheckLayers, QueryTriggerInteraction.Ignore))
            {
                origin = camTrans.position - 3f * camTrans.right;
                vector = position - origin;
                direction = vector.normalized;

                if (Physics.Raycast(origin, direction, vector.magnitude, occlusionCheckLayers, QueryTriggerInteraction.Ignore))
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Lanes without primary lanes take any distance with a 10-unit margin at each end. Other lanes
    /// pick, with even odds, a point before stoppingPointTf or after minTfToUnlock, never the span
    /// between. Callers must ensure mLanes is not empty.
    /// </summary>
    void GetRandomLaneAndDistance(out MGAiLane lane, out float distance)
    {
        lane = mLanes[UnityEngine.Random.Range(0, mLanes.Count)];

        if (lane.primaryLanes.Count == 0)
        {
            distance = UnityEngine.Random.Range(10f, lane.linearSpline.Length - 10f);
        }
        else
        {
            if (UnityEngine.Random.Range(0, 2) == 0)
            {
                distance = UnityEngine.Random.Range(10, lane.linearSpline.TFToDistance(lane.stoppingPointTf) - 10);
            }
            else
            {
                distance = UnityEngine.Random.Range(lane.linearSpline.TFToDistance(lane.minTfToUnlock) + 10, lane.linearSpline.Length - 10);
            }
        }
    }

    void SpawnVehicles()
    {
        if (mCam == null || mLanes.Count == 0)
            return;

        if (mSpawnedVehicles.Count < maxCarCount)
        {
            if (MGAIPoolManager.GetInstance().Count == 0)
                return;

            GetRandomLaneAndDistance(out lane, out distance);
            var isBidirectional = lane.parentRoadway != null && lane.parentRoadway.bidirectional;

            var position = lane.linearSpline.InterpolateByDistance(distance);

            // The ray starts 2 units up and reaches 3 units down, so ground must lie between 2
            // units above and 1 unit below the point.
            if (!Physics.Raycast(position + 2f * Vector3.up, Vector3.down, 3f, groundLayers, QueryTriggerInteraction.Ignore))
                return;

            var direction = lane.linearSpline.GetTangentByDistance(distance);
            // Distance and angle are measured on the horizontal XZ plane.
            var camDist = Vector2.Distance(mCam.transform.position.xz(), position.xz());
            var camAngle = Vector2.Angle(mCam.transform.forward.xz(), position.xz() - mCam.transform.position.xz());

            if (lane.HasValidConnections)
            {
                // A point qualifies if it is beyond minSpawnDistance and either outside the view
                // angle or occluded, or if it is beyond unconditionalSpawnDist. Example: at 200
                // units and 30 degrees, it needs occlusion; at 450 units, nothing else is checked.
                if ((camDist > minSpawnDistance && (camAngle > minCameraToSpawnPointAngle || IsOccluded(mCam.transform, position))) || camDist > unconditionalSpawnDist)
                {
                    // The clearance radius is 15 for lanes of a bidirectional roadway and 30
                    // otherwise.
                    if (!Physics.CheckSphere(position, isBidirectional ? 15 : 30, collisionCheckLayers, QueryTriggerInteraction.Ignore))
                    {
                        veh = MGAIPoolManager.GetInstance().GetItem();

                        // Outside cities, a car is redrawn up to three times while it is
                        // city-only, or slower than 90% of the limit on a left lane. Example: with
                        // limit 30, a car with max speed 25 is below 27 and is redrawn. After
                        // three tries a slow car may still be used; a city-only car is rejected
                        // just below.
                        for (int i = 0; !isCity && ((veh.cityOnly || veh.GetMaxSpeed() < 0.9f * lane.speedLimit && lane.IsLeft) && i < 3); i++)
                        {
                            MGAIPoolManager.GetInstance().SetItem(veh);
                            veh = MGAIPoolManager.GetInstance().GetItem();
                        }

                        if (veh.cityOnly && !isCity)
                        {
                            MGAIPoolManager.GetInstance().SetItem(veh);
                            return;
                        }

                        veh.transform.position = position;

                        // Rotation is set only for a usable tangent; GetTangentByDistance returns
                        // zero past the lane's end.
                        if (direction.sqrMagnitude > 0.01f)
                            veh.transform.rotation = Quaternion.LookRotation(direction);



                        mSpawnedVehicles.Add(veh);
                        veh.CurrentLane = lane;
                        veh.CurrentLaneDistance = distance;
                        veh.PreviousLaneDist = distance;
                        veh.SetWaypoint(position, Vector3.zero, false);
                        // Cars placed beyond unconditionalSpawnDist are protected from view-angle
                        // despawning. They still leave when inactive or beyond
                        // unconditionalDespawnDist.
                        veh.isProtected = camDist > unconditionalSpawnDist;
                        veh.SetActive(true);
                    }
                }
            }
        }
    }

    void UnspawnVehicles()
    {
        if (mCam == null)
            return;

        // Iterates backward so RemoveAt does not skip entries, and stops after two removals per
        // pass.
        for (int i = mSpawnedVehicles.Count - 1, despawned = 0; i > -1 && despawned < 2; i--)
        {
            veh = mSpawnedVehicles[i];
            var camDist = Vector2.Distance(veh.transform.position.xz(), mCam.transform.position.xz());
            var camAngle = Vector2.Angle(mCam.transform.forward.xz(), veh.transform.position.xz() - mCam.transform.position.xz());

            // An inactive car is always returned. An active car must be beyond despawnDistance and
            // also either out of view and unprotected, or beyond unconditionalDespawnDist.
            if (camDist > despawnDistance || !veh.gameObject.activeSelf)
            {
                if ((camAngle > minCameraToSpawnPointAngle && !veh.isProtected) || !veh.gameObject.activeSelf || camDist > unconditionalDespawnDist)
                {
                    veh.SetActive(false);
                    MGAIPoolManager.GetInstance().SetItem(veh);
                    mSpawnedVehicles.RemoveAt(i);
                    despawned++;
                }
            }
        }
    }

    /// <summary>
    /// Zones created after a lane is logged never receive that lane. A lane inside several spawn
    /// rectangles joins each of those zones.
    /// </summary>
    public static void LogLane(MGAiLane lane)
    {
        for (int i = 0; i < spawnZones.Count; i++)
        {
            if (spawnZones[i].Contains(lane.Center, spawnZones[i].spawnSize))
            {
                spawnZones[i].mLanes.Add(lane);
            }
        }
    }

    /// <summary>
    /// Timing uses Time.deltaTime, so this must be called from the main thread. The timer resets
    /// even when the pool is missing.
    /// </summary>
    public void SpawnUpdate()
    {
        spawnTimer += Time.deltaTime;

        if (spawnTimer > timeStep)
        {
            spawnTimer = 0f;


            if (MGAIPoolManager.GetInstance() == null)
            {
                return;
            }

            if (mIsActive)
            {
                SpawnVehicles();
            }
        }
    }

    public void DespawnUpdate()
    {
        despawnTimer += Time.deltaTime;

        if (despawnTimer > timeStep)
        {
            despawnTimer = 0f;


            if (MGAIPoolManager.GetInstance() == null)
            {
                return;
            }

            if (mSpawnedVehicles.Count > 0)
            {
                UnspawnVehicles();
            }
        }
    }

    /// <summary>
    /// The camera is taken from Camera.main lazily. The zone switches off when the camera is lost
    /// or leaves the boundary rectangle.
    /// </summary>
    public void CheckActivation()
    {
        if (mCam == null)
            mCam = Camera.main;

        if (mIsActive)
        {
            if (mCam == null || !Contains(mCam.transform.position, boundarySize))
                mIsActive = false;
        }
        else
        {
            if (mCam != null && Contains(mCam.transform.position, boundarySize))
                mIsActive = true;
        }
    }

    /// <summary>
    /// This is a full 3D distance, including height, and it is 0 when there is no camera.
    /// </summary>
    public float Distance()
    {
        if (mCam == null)
            return 0f;

        return Vector3.Distance(mCam.transform.position, transform.position);
    }

    void OnDestroy()
    {
        if (spawnZones != null && spawnZones.Count > 0)
        {
            spawnZones.Remove(this);
        }
    }
}
