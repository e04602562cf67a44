/*
 * A city zone that owns one additive scene. The stream manager calls LoadScene or UnloadScene
 * depending on whether the player is inside cityCollider's radius, and reads isLoading and
 * isLoaded for its pending count. The two flags step from idle to loading to loaded, then back
 * through loading to idle. Coroutines poll each async operation and set the next state when it
 * finishes. GetRoads separately lists the road objects whose centres lie inside the trigger's
 * child box colliders.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class MGSyncTrigger : MonoBehaviour
{
    public string sceneName = string.Empty;
    public List<MGRoadObject> roadsToIgnore = new List<MGRoadObject>();
    public MGRoadObject[] roadsToRemove;

    public Scene scene;
    public SphereCollider cityCollider;
    public bool isLoading;
    public bool isLoaded;
    public GameObject cityGameObject;

    void Start()
    {
        
    }

    /// <summary>
    /// Only roads with generateRoad set are tested, while every crossroad is tested. A road inside
    /// several boxes is added once, and any whose id matches an entry in roadsToIgnore is left out.
    /// The result is also stored in roadsToRemove.
    /// </summary>
    public List<MGRoadObject> GetRoads()
    {
        List<MGRoadObject> result = new List<MGRoadObject>();
        BoxCollider[] allCollider = GetComponentsInChildren<BoxCollider>();
        foreach (MGRoad r in MGRoadManager.GetInstance().roads)
        {
            if (r.generateRoad)
            {
                foreach (BoxCollider bc in allCollider)
                {
                    if (bc.bounds.Contains(r.GetCenter()) && !result.Contains(r))
                    {
                        bool include = true;
                        foreach (MGRoadObject tempRoad  in roadsToIgnore)
                        {
                            if (tempRoad.GetId() == r.GetId())
                            {
                                include = false;
                            }
                        }
                        if (include)
                        result.Add(r);
                    }
                }
            }
        }
        MGCrossRoad[] crossRoads = MGRoadManager.GetInstance().GetCrossRoads();

        foreach (MGCrossRoad r in crossRoads)
        {
            foreach (BoxCollider bc in allCollider)
            {
                if (bc.bounds.Contains(r.GetCenter()) && !result.Contains(r))
                {
                    bool include = true;
                    foreach (MGRoadObject tempRoad in roadsToIgnore)
                    {
                        if (tempRoad.GetId() == r.GetId())
                        {
                            include = false;
                        }
                    }
                    if (include)
                        result.Add(r);
                }
            }
        }

        roadsToRemove = result.ToArray();

        return result;
    }


    LayerMask lastLayerMask;

    /// <summary>
    /// Records the mask in lastLayerMask and returns a list holding only cityGameObject.
    /// </summary>
    public List<GameObject> GetObjects(LayerMask layerMask)
    {
        lastLayerMask = layerMask;
        BoxCollider[] allCollider = GetComponentsInChildren<BoxCollider>();
        

        MeshRenderer[] m = FindObjectsOfType<MeshRenderer>();

        Bounds b;

        List<GameObject> result = new List<GameObject>();
        result.Add(cityGameObject);
        return result;
    }

    /// <summary>
    /// Starts only from idle. With an empty sceneName it still marks itself loading but issues no
    /// load.
    /// </summary>
    public void LoadScene()
    {
        if (!isLoading && !isLoaded)
        {
            isLoading = true;
            if (sceneName != string.Empty)
            {
                AsyncOperation loadOperation = SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);
                StartCoroutine(CheckIsLoaded(loadOperation));
            }
        }
    }

    /// <summary>
    /// Starts only from fully loaded and idle, reusing isLoading as the busy flag while unloading.
    /// </summary>
    public void UnloadScene()
    {
        if(isLoaded && !isLoading)
        {
            isLoading = true;
            if (sceneName != string.Empty)
            {
                AsyncOperation loadOperation = SceneManager.UnloadSceneAsync(sceneName);
                StartCoroutine(CheckIsUnloaded(loadOperation));
            }
        }
    }

    /// <summary>
    /// Polls once a second, so the flags can change up to a second after the load finishes.
    /// </summary>
    public IEnumerator CheckIsLoaded(AsyncOperation loadOperation)
    {
        while (!loadOperation.isDone)
        {
            yield return new WaitForSeconds(1f);
        }

        
        isLoading = false;
        isLoaded = true;
        yield return null;
    }

    /// <summary>
    /// Returns the trigger to idle after the scene is gone and releases assets that no longer have
    /// users.
    /// </summary>
    public IEnumerator CheckIsUnloaded(AsyncOperation loadOperation)
    {
        while (!loadOperation.isDone)
        {
            yield return new WaitForSeconds(1f);
        }


        isLoading = false;
        isLoaded = false;

        Resources.UnloadUnusedAssets();
        yield return null;
    }
}
