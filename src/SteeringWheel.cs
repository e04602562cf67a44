/*
 * Each frame sets the local rotation to the start rotation turned about local forward by minus
 * steering times maxAngle, looking up the parent Vehicle until one is found and doing nothing
 * while it or its controller is missing.
 */
using UnityEngine;

// The cab's steering wheel mesh: turns with the truck's steering.
public class SteeringWheel : MonoBehaviour
{
    public float currentAngle;
    public float maxAngle = 450f;
    Vehicle vehicle;
    Quaternion startRotation;

    void Awake()
    {
        startRotation = transform.localRotation;
    }

    void Update()
    {
        if (vehicle == null)
        {
            vehicle = GetComponentInParent<Vehicle>();
        }
        if (vehicle == null || vehicle.carCtrl == null)
        {
            return;
        }
        // Steering 0.5 with maxAngle 450 gives 225 degrees.
        currentAngle = vehicle.carCtrl.steering * maxAngle;
        transform.localRotation = startRotation * Quaternion.AngleAxis(-currentAngle, Vector3.forward);
    }
}
