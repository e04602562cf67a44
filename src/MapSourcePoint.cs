/*
 * Publishes the most recently awakened instance through a static property and hides its icon until
 * it is needed.
 */
using UnityEngine;

public class MapSourcePoint : MonoBehaviour
{
    public GameObject icon;

    static MapSourcePoint instance;
    public static MapSourcePoint Instance
    {
        get { return instance; }

    }
    void Awake()
    {
        instance = this;
        icon.SetActive(false);
    }
}
