/*
 * Holds a scene name with unload and loaded flags as inspector data.
 */
using UnityEngine;

public class MGSyncLoader : MonoBehaviour
{
    public string sceneName = string.Empty;
    public bool unloadScene;
    public bool isLoaded;

    MGSyncTrigger syncTrigger;
    

}
