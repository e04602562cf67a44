/*
 * Runs AI updates for registered cars and lanes on a background thread, and forwards frame and
 * physics hooks for cars and crossings on Unity's main thread. Only one instance is kept; any
 * later one destroys its GameObject. Static Log and LogOut methods register and unregister
 * objects, and the car and lane lists are locked both while changing and while the thread iterates
 * them. The thread accumulates wall-clock time and, once it exceeds sleepTime, passes that total
 * to every car and then every lane. Update restarts the thread if it has ended, and OnDestroy
 * signals it and waits for it.
 */
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using System;

public class MGAiScheduler : MonoBehaviour
{
    private static MGAiScheduler instance;
    private Thread mAiThread;
    /// <summary>
    /// Volatile so the background loop sees the stop flag set by OnDestroy on the main thread.
    /// </summary>
    private volatile bool mStopThread;

    private List<MGAiCar> mCars = new List<MGAiCar>();
    private List<MGAiLane> mAiLanes = new List<MGAiLane>();
    private List<MGAiCrossing> mAiCrossroads = new List<MGAiCrossing>();

    public int debugCarCount;

    private float sleepTime = 0.02f;
    private float timer;
    private DateTime mPreviousTimestamp;
    private float deltaTime = 0.02f;
    private float time;

    public int maxMainThreadUpdatesPerFrame = 10;
    private int index;

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
            // An exception ends the thread after being logged; Update later starts a replacement.
            // IsBackground keeps the thread from holding the process open.
            mAiThread = new Thread(() => { try { AiUpdate(); } catch (Exception e) { Debug.LogError(e); } }) { IsBackground = true };
            mAiThread.Start();
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public static void LogAiCar(MGAiCar aiCar)
    {
        if (instance == null)
            return;

        lock (instance.mCars)
        {
            instance.mCars.Add(aiCar);
            // Public mirror of the car count, updated under the same lock as the list.
            instance.debugCarCount = instance.mCars.Count;
        }
    }

    public static void LogOutAiCar(MGAiCar aiCar)
    {
        if (instance == null)
            return;

        lock (instance.mCars)
        {
            instance.mCars.Remove(aiCar);
            instance.debugCarCount = instance.mCars.Count;
        }
    }

    public static void LogAiLane(MGAiLane lane)
    {
        if (instance == null)
            return;

        lock (instance.mAiLanes)
        {
            instance.mAiLanes.Add(lane);
        }
    }

    public static void LogOutAiLane(MGAiLane lane)
    {
        if (instance == null)
            return;

        lock (instance.mAiLanes)
        {
            instance.mAiLanes.Remove(lane);
        }
    }

    public static void LogAiCrossroad(MGAiCrossing cross)
    {
        if (instance == null)
            return;

        // Crossings are not locked, and duplicates are rejected here. Cars and lanes have no such
        // check, so they can be added twice.
        if (!instance.mAiCrossroads.Contains(cross))
            instance.mAiCrossroads.Add(cross);
    }

    public static void LogOutAiCrossroad(MGAiCrossing cross)
    {
        if (instance == null)
            return;

        instance.mAiCrossroads.Remove(cross);
    }

    /// <summary>
    /// The loop does not sleep. It spins, reading DateTime.Now on every pass until mStopThread is
    /// set.
    /// </summary>
    private void AiUpdate()
    {
        bool hasPreviousTimestamp = false;

        while (!mStopThread)
        {
            var timestamp = DateTime.Now;

            // The first pass keeps the initial deltaTime of 0.02.
            if (hasPreviousTimestamp)
                deltaTime = (float)((timestamp - mPreviousTimestamp).TotalSeconds);
            else
                hasPreviousTimestamp = true;

            mPreviousTimestamp = timestamp;
            timer += deltaTime;

            // Example: with sleepTime 0.02 and passes 0.005 s apart, timer reaches 0.02 after four
            // passes, which is not greater. On the fifth pass it reaches 0.025, so each car and
            // lane receives 0.025 and timer resets to 0.
            if (timer > sleepTime)
            {
                lock (instance.mCars)
                {
                    for (int i = 0; i < instance.mCars.Count; i++)
                    {
                        // Cars run before lanes in each tick. Because the mCars lock is held for
                        // the whole loop, LogAiCar and LogOutAiCar block until it ends.
                        instance.mCars[i].AiUpdate(timer);
                    }
                }

                lock (instance.mAiLanes)
                {
                    for (int i = 0; i < instance.mAiLanes.Count; i++)
                    {
                        instance.mAiLanes[i].ManagedUpdate(timer);
                    }
                }

                timer = 0f;
            }
        }
    }

    void Update()
    {
        // Caches Time.time so GetTime returns the value from the latest Update or FixedUpdate
        // without calling Unity's Time API.
        time = Time.time;

        for (int i = 0; i < instance.mCars.Count; i++)
        {
            instance.mCars[i].MainThreadUpdate();
        }

        // Checked every frame, so a thread that died from a logged exception is replaced on the
        // next Update.
        if (!mAiThread.IsAlive)
        {
            mAiThread = new Thread(() => { try { AiUpdate(); } catch (Exception e) { Debug.LogError(e); } }) { IsBackground = true };
            mAiThread.Start();
        }

        for (int i = 0; i < instance.mAiCrossroads.Count; i++)
        {
            instance.mAiCrossroads[i].ManagedUpdate();
        }
    }

    void FixedUpdate()
    {
        time = Time.time;

        for (int i = 0; i < instance.mCars.Count; i++)
        {
            instance.mCars[i].MainThreadFixedUpdate();
        }
    }

    public static float GetTime()
    {
        // Needs a live instance; instance is null before the first Awake and after the owner's
        // OnDestroy.
        return instance.time;
    }

    void OnDestroy()
    {
        // Join blocks the main thread until the loop finishes its current pass and sees the flag.
        if (mAiThread != null && mAiThread.IsAlive)
        {
            mStopThread = true;
            mAiThread.Join();
        }

        mAiLanes.Clear();
        mAiCrossroads.Clear();
        mCars.Clear();
        // Only the owning instance clears the static field, so destroying a duplicate from Awake
        // leaves the active scheduler in place.
        if (instance == this)
            instance = null;
    }
}
