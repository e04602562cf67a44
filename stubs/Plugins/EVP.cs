// Stand-in for Edy's Vehicle Physics (EVP): the vehicle and camera controllers hold their settings and inputs; no simulation.
using System;
using UnityEngine;

namespace EVP
{
    [Serializable]
    public class Wheel
    {
        public WheelCollider wheelCollider;
    }

    public class VehicleController : MonoBehaviour
    {
        public Wheel[] wheels = new Wheel[0];
        public float maxSpeedForward = 27.78f;
        public float maxSpeedReverse = 12f;
        public float maxSteerAngle = 35f;
        public float throttleInput;
        public float brakeInput;
        public float steerInput;

        public void Init()
        {
        }
    }

    public class VehicleCameraController : MonoBehaviour
    {
        public Transform target;
    }
}
