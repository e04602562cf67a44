/*
 * Drives the game clock. On Start it sets DayCycle's update interval and repeats UpdateTime every
 * 1/timeMultiplier seconds. Each tick adds one minute to the current profile's totalMinutes and
 * raises GameEvents.TimeChanged, and disabling the component cancels the repetition.
 */
using System;
using Jalnovio;
using UnityEngine;

public class GameTimer : MonoBehaviour
{
    [Range(0.01f, 250f), Tooltip("Wieksza wartosc to szybszy uplyw czasu")]
    public float timeMultiplier = 2f;

    private void Start()
    {
        DayCycle.GetInstance().SetUpdateInterval(1f / timeMultiplier);
        StartInvoke();
    }

    public void StartInvoke()
    {
        // With timeMultiplier 2 the interval is 0.5 s, so two game minutes pass per real second.
        InvokeRepeating("UpdateTime", 0f, 1f / timeMultiplier);
    }

    public void StopInvoke()
    {
        CancelInvoke("UpdateTime");
    }

    public static GameTimer GetInstance()
    {
        // Searches the scene on every call and gives null when no GameTimer exists.
        return FindObjectOfType<GameTimer>();
    }

    private void UpdateTime()
    {
        if (Singleton<GameController>.Instance.currentProfile != null)
        {
            Singleton<GameController>.Instance.currentProfile.profileData.totalMinutes++;
            Singleton<GameEvents>.Instance.TimeChanged();
        }
    }

    private void OnDisable()
    {
        StopInvoke();
    }
}
