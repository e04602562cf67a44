/*
 * Streams additive scenes around the player. Each position report reaches RecalculatePosition
 * through the static OnPlayerPositionChange event. That handler loads or unloads city trigger
 * scenes by their sphere radius and road scenes by their distance to stored points. A road scene
 * also pulls in its nearby scenes, which are reference-counted in loadedScenes because several
 * road scenes can share one. scenesLoadingCount rises with every requested load and falls in the
 * sceneLoaded callback; when it returns to zero after road loading has begun, the Game scene is
 * made active and GameSceneLoaded is raised once. Standing still or pausing starts an unused-asset
 * cleanup, throttled by updateCounter.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

[ExecuteInEditMode]
public class MGStreamManager : MonoBehaviour
{
    /// <summary>
    /// World-space distance used by IsNear: a road scene is near when any of its points is strictly
    /// closer than this.
    /// </summary>
    public int range = 1000;
    public delegate void PlayerAction(Vector3 position);
    public static event PlayerAction OnPlayerPositionChange;

    public RoadStreamScene[] roadScenes;

    /// <summary>
    /// Reference count per nearby-scene key, meaning how many loaded road scenes list it. If two
    /// road scenes share a key the count reaches 2, and the scene is unloaded only after both have
    /// left range and the count drops to 0.
    /// </summary>
    public Dictionary<string, int> loadedScenes = new Dictionary<string, int>();

    /// <summary>
    /// Gets one entry per nearby scene each time a road scene starts loading, so shared scenes can
    /// appear more than once; sceneLoaded searches it to store the loaded Scene handle.
    /// </summary>
    public List<RoadNearStreamScene> loadedNearScenes = new List<RoadNearStreamScene>();
    public List<MGSyncTrigger> cityTriggers = new List<MGSyncTrigger>();
    static MGStreamManager _instance = null;

    /// <summary>
    /// Counts every report for the asset-unload throttle, even one that is skipped; the zero
    /// position is filtered out here because RecalculatePosition throws on it.
    /// </summary>
    public void PlayerChangePosition(Vector3 position)
    {
        updateCounter++;
        if (position != Vector3.zero)
        {
            if (OnPlayerPositionChange != null)
            {
                OnPlayerPositionChange(position);
            }
        }
    }

    /// <summary>
    /// Finds the GameObject named MGStreamManager on first use and caches its component; while no
    /// such object exists it returns null and searches again on the next call.
    /// </summary>
    public static MGStreamManager GetInstance()
    {
        if (_instance == null)
        {
            GameObject gobj = GameObject.Find("MGStreamManager");
            if (gobj != null)
            {
                _instance = gobj.GetComponent<MGStreamManager>();
            }
        }
        return _instance;
    }

    [System.Serializable]
    public class RoadNearStreamScene
    {
       public Vector3 center = Vector3.zero;

        public MGRoadObject roadObject;
        public Scene scene;
        public string key;
        public bool isLoading;
        public int isUsedBy;
    }

    [System.Serializable]
    public class RoadStreamScene
    {
        public Vector3 center = Vector3.zero;
        public string key;
        public Scene scene;
        public bool isLoading;
        public RoadNearStreamScene[] nearBy;

        public Vector3[] points;

        /// <summary>
        /// Re-reads each nearby scene handle by key, so scene.isLoaded reflects what is loaded now;
        /// a key with no loaded scene yields an invalid handle.
        /// </summary>
        public void Refresh(string id)
        {
            if (nearBy != null)
            {
                if (nearBy.Length > 0)
                {
                    for (int i = 0; i < nearBy.Length; i++)
                    {
                        nearBy[i].scene = SceneManager.GetSceneByName(nearBy[i].key);
                    }
                }
            }
        }

        /// <summary>
        /// Must run before IsNear, which iterates points.
        /// </summary>
        public void SetPoints(MGRoadObject obj)
        {
            points = obj.GetPoints().ToArray();
        }


        /// <summary>
        /// Returns at the first point within range. With range 1000, a point 999 units away counts
        /// and one exactly 1000 away does not.
        /// </summary>
        public bool IsNear(Vector3 playerPosition,int range)
        {
            foreach (Vector3 v in points)
            {
                if (Vector3.Distance(playerPosition, v) < range)
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Pending loads: incremented for each requested scene load and decremented by
    /// SceneManager_sceneLoaded when a matching scene arrives.
    /// </summary>
    public int scenesLoadingCount;
    /// <summary>
    /// Set the first time pending loads drain, so Game activation and GameSceneLoaded happen only
    /// once.
    /// </summary>
    public bool initState;
    /// <summary>
    /// Only road-scene loads set this, so the count reaching zero from city trigger loads alone
    /// does not finish initial loading.
    /// </summary>
    public bool isLoadingStarted;

    /// <summary>
    /// Clears the pending flags, which are serialized and would otherwise stop a scene from ever
    /// being requested again (see the isLoading guard in RecalculatePosition). It then subscribes
    /// the three handlers that OnDisable removes.
    /// </summary>
    public void OnEnable()
    {
        scenesLoadingCount = 0;
        if (roadScenes != null)
        {
            for (int i = 0; i < roadScenes.Length; i++)
            {
                roadScenes[i].isLoading = false;

                for (int j = 0; j < roadScenes[i].nearBy.Length; j++)
                {
                    roadScenes[i].nearBy[j].isLoading = false;
                }
            }
        }

        UnityEngine.SceneManagement.SceneManager.sceneLoaded += SceneManager_sceneLoaded;
        HudEvents.OnPauseGameAction += UnloadAssets;
        OnPlayerPositionChange += RecalculatePosition;
    }

    public void OnDisable()
    {
        OnPlayerPositionChange -= RecalculatePosition;
        UnityEngine.SceneManagement.SceneManager.sceneLoaded -= SceneManager_sceneLoaded;
        HudEvents.OnPauseGameAction -= UnloadAssets;
    }

    /// <summary>
    /// Minimum number of position reports between throttled asset unloads; at one report per
    /// second, 180 is about three minutes.
    /// </summary>
    public int updatesToUnload = 180;
    /// <summary>
    /// Starts very high so the first throttled unload runs at once.
    /// </summary>
    int updateCounter = 10000000;
    private Vector3 previousPos = Vector3.zero;
    
    /// <summary>
    /// Unchecked calls always unload; checked calls wait until more than updatesToUnload reports
    /// have passed since the last unload.
    /// </summary>
    public void UnloadAssets(bool checkTime = false)
    {
        if(updateCounter>updatesToUnload || !checkTime)
        {
            UnloadAssets();
        }
    }

    void UnloadAssets()
    {
        Resources.UnloadUnusedAssets();
        updateCounter = 0;
    }

    /// <summary>
    /// Checks road scenes, queued nearby scenes and city triggers in turn, takes the first match in
    /// each and decrements the pending count for it.
    /// </summary>
    private void SceneManager_sceneLoaded(Scene loadedScene, LoadSceneMode mode)
    {
        foreach (RoadStreamScene rs in roadScenes)
        {
            if (rs.key == loadedScene.name)
            {
                rs.scene = loadedScene;
                scenesLoadingCount--;
                break;
            }
        }

        foreach (RoadNearStreamScene rs in loadedNearScenes)
        {
            if (rs.key == loadedScene.name)
            {
                rs.scene = loadedScene;
                scenesLoadingCount--;
                break;
            }
        }

        foreach (MGSyncTrigger sync_trigger in cityTriggers)
        {
            // Counts only a trigger still waiting on its own load, and sets its flags here before
            // its one-second polling coroutine does.
            if (sync_trigger.sceneName == loadedScene.name && sync_trigger.isLoading && !sync_trigger.isLoaded)
            {
                scenesLoadingCount--;
                sync_trigger.isLoading = false;
                sync_trigger.isLoaded = true;
                break;
            }
        }

        // With nothing pending, makes the Game scene active and signals that the game scene has
        // loaded, the first time only.
        if (scenesLoadingCount == 0)
        {
            if (isLoadingStarted)
            {
                if (!initState)
                {
                    initState = true;
                    UnityEngine.SceneManagement.SceneManager.SetActiveScene(UnityEngine.SceneManagement.SceneManager.GetSceneByName("Game"));
                    if(Jalnovio.Singleton<GameEvents>.Instance != null)
                        Jalnovio.Singleton<GameEvents>.Instance.GameSceneLoaded();
                }
            }
        }
    }

    public void RecalculatePosition(Vector3 position)
    {
        if (position == Vector3.zero)
        {
            throw new System.Exception();
        }
        // Moving less than 0.05 units since the last report counts as standing still, which allows
        // a throttled asset unload.
        float pos_change = Vector3.Distance(position, previousPos);
        if (pos_change < 0.05f)
        {
            UnloadAssets(true);
        }
        previousPos = position;
        foreach (MGSyncTrigger tr in cityTriggers)
        {
            if (Vector3.Distance(tr.cityCollider.transform.position, position) < tr.cityCollider.radius)
            {
                // Mirrors LoadScene's own guard, so the count only grows when a load with a scene
                // name actually starts and a sceneLoaded event will follow.
                if (!tr.isLoading && !tr.isLoaded && tr.sceneName != string.Empty) scenesLoadingCount++;
                tr.LoadScene();
            }
            else
            {
                // UnloadScene does nothing unless the trigger is fully loaded and idle, so
                // repeated calls on every report have no effect until then.
                tr.UnloadScene();
            }
        }

        foreach (RoadStreamScene rs in roadScenes)
        {
            if (rs != null)
            {
                // Refreshes nearby handles first so the checks below see their current load state.
                rs.Refresh(rs.key);

                if (rs.IsNear(position, range))
                {
                    // The scene handle stays unloaded until sceneLoaded stores it, so isLoading
                    // blocks a second request while the first is pending.
                    if (!rs.scene.isLoaded && !rs.isLoading)
                    {
                        rs.isLoading = true;
                        isLoadingStarted = true;
                        scenesLoadingCount++;
                        // Outside play mode only the flags and counter change; no scene is loaded.
                        if (Application.isPlaying)
                        {
                            AsyncOperation sceneLoading = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(rs.key, LoadSceneMode.Additive);
                            
                            foreach (RoadNearStreamScene nrs in rs.nearBy)
                            {
                                loadedNearScenes.Add(nrs);
                                // The first road scene to reference a nearby key loads it; later
                                // ones only raise its count, for example from 1 to 2.
                                if (loadedScenes.ContainsKey(nrs.key) == false)
                                {
                                    loadedScenes.Add(nrs.key, 1);
                                    if (!nrs.scene.isLoaded && !nrs.isLoading)
                                    {
                                        nrs.isLoading = true;
                                        scenesLoadingCount++;
                                        sceneLoading = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(nrs.key, LoadSceneMode.Additive);
                                    }
                                }
                                else
                                {
                                    loadedScenes[nrs.key]++;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Only a scene that has finished loading is unloaded; each of its nearby
                    // scenes then loses one reference.
                    if (rs.scene.isLoaded)
                    {
                        rs.isLoading = false;
                        if (Application.isPlaying)
                        {
                            UnityEngine.SceneManagement.SceneManager.UnloadScene(rs.scene);
                            foreach (RoadNearStreamScene nrs in rs.nearBy)
                            {
                                // Removes one occurrence, matching the single Add made when this
                                // road scene loaded.
                                loadedNearScenes.Remove(nrs);
                                if (loadedScenes.ContainsKey(nrs.key))
                                {
                                    loadedScenes[nrs.key]--;
                                    // At zero no loaded road scene needs it, so the key is dropped
                                    // and the scene unloaded.
                                    if (loadedScenes[nrs.key] <= 0)
                                    {
                                        nrs.isLoading = false;
                                        loadedScenes.Remove(nrs.key);

                                        // When the stored handle is not valid, the scene is looked
                                        // up by key, so it is still unloaded if its handle was
                                        // never recorded.
                                        if (nrs.scene.IsValid())
                                        {
                                            UnityEngine.SceneManagement.SceneManager.UnloadScene(nrs.scene);
                                        }
                                        else
                                        {
                                            Scene sc = SceneManager.GetSceneByName(nrs.key);
                                            if (sc.IsValid())
                                            {
                                                UnityEngine.SceneManagement.SceneManager.UnloadScene(sc);
                                            }
                                        }
                                    } 
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
