/*
 * A trailer attached to an AI truck: it copies wheel collider poses to visible wheels and answers
 * IRoadVehicle queries by forwarding them to ConnectedTruck. It never reports as the player,
 * ignores lane-change requests, and deactivates itself once the truck's GameObject is inactive.
 */
using UnityEngine;

public class MGAiTrailer : MonoBehaviour, IRoadVehicle
{
    private Rigidbody mRigidbody;

    public MGAiCar ConnectedTruck { get; set; }
    /// <summary>
    /// The Rigidbody is fetched on first access and cached.
    /// </summary>
    public Rigidbody Rigidbody { get { if (mRigidbody == null) mRigidbody = GetComponent<Rigidbody>(); return mRigidbody; } }
    public Transform truckConnector;

    public WheelCollider[] wheelColliders;
    public Transform[] wheelTransforms;

    public bool updateWheels;

    void Update()
    {
        if (updateWheels)
        {
            // Pairs entries by index, so wheelTransforms needs at least as many entries as
            // wheelColliders.
            for (int i = 0; i < wheelColliders.Length; i++)
            {
                wheelColliders[i].GetWorldPose(out var position, out var rotation);
                wheelTransforms[i].position = position;
                wheelTransforms[i].rotation = rotation;
            }
        }

        // ConnectedTruck must be assigned before the first Update, or this access throws.
        if (!ConnectedTruck.gameObject.activeSelf)
        {
            gameObject.SetActive(false);
        }
    }

    public float GetMaxSpeed()
    {
        return ConnectedTruck.GetMaxSpeed();
    }

    public float GetSpeed()
    {
        return ConnectedTruck.GetSpeed();
    }

    public float GetSteer()
    {
        return ConnectedTruck.GetSteer();
    }

    public bool IsWaiting()
    {
        return ConnectedTruck.IsWaiting();
    }

    public void RequestLaneChange()
    {
    }

    public Vector3 GetPosition()
    {
        return ConnectedTruck.GetPosition();
    }

    public Vector3 GetForward()
    {
        return ConnectedTruck.GetForward();
    }

    public Vector3 GetVelocity()
    {
        return ConnectedTruck.GetVelocity();
    }

    public bool IsOvertakingVehicle()
    {
        return ConnectedTruck.IsOvertakingVehicle();
    }

    public MGAiLane GetCurrentLane()
    {
        return ConnectedTruck.GetCurrentLane();
    }

    public bool GetIsActive()
    {
        return ConnectedTruck.GetIsActive();
    }

    public bool IsPlayer()
    {
        return false;
    }
}
