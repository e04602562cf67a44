/*
 * Publishes the most recently awakened instance through a static property and hides its icon until
 * it is needed.
 */
using UnityEngine;

public class MapDestinationPoint : MonoBehaviour
{
    public GameObject icon;

    static MapDestinationPoint instance;
    public static MapDestinationPoint Instance
    {
        get { return instance; }

    }
    void Awake()
    {
        instance = this;
        icon.SetActive(false);
    }
}
