// Stand-in for the UnityCar-style car-physics package (with the studio's additions): drivetrain, fuel tank, controllers and sound hold their values; no simulation.
using UnityEngine;

public class FuelTank : MonoBehaviour
{
    public float tankCapacity = 50f;
    public float currentFuel = 50f;
}

public class Drivetrain : MonoBehaviour
{
    // Gear index 0 = reverse, 1 = neutral, 2.. = forward gears; shifts are instant.
    public int gear = 1;
    public int nextGear = 1;
    public int gearCount = 8;
    public bool automatic = true;
    public bool autoClutch = true;
    public bool autoReverse = true;
    public bool engaging;
    public bool changingGear;
    public float shiftTime = 0.5f;
    public float maxPower = 200f;
    public bool CanShiftAgain = true;
    public bool cruiseControl;
    public bool engineStarted;
    public FuelTank[] fuelTanks;

    public int neutral { get { return 1; } }
    public int first { get { return 2; } }
    public int firstReverse { get { return 0; } }
    public CarController carController { get { return GetComponent<CarController>(); } }

    void Awake()
    {
        if (fuelTanks == null || fuelTanks.Length == 0)
            fuelTanks = GetComponentsInChildren<FuelTank>();
    }

    public void Shift(int g)
    {
        gear = nextGear = System.Math.Clamp(g, 0, gearCount - 1);
    }
}

public class CarController : MonoBehaviour
{
    public float maxSpeed = 100f;
    public float maxSpeedOrig;
    public float maxSpeedCC;
    public float unlockedMaxSpeed = 130f;
    public float speedDescFactor = 5f;
    public bool downHill;
    public float throttleInput;
    public float handbrakeInput;
    public float steerInput;

    public Drivetrain drivetrain { get { return GetComponent<Drivetrain>(); } }
    public float steering { get { return steerInput; } }

    public float realVelo
    {
        get
        {
            var body = GetComponent<Rigidbody>();
            return body == null ? 0f : body.velocity.magnitude * 3.6f;
        }
    }

    protected virtual void Start()
    {
        maxSpeedOrig = maxSpeed;
    }
}

public class MobileCarController : CarController
{
    public bool throttlePressed;
    public bool forwardDirection = true;

    public void setThrottle()
    {
        throttleInput = 1f;
    }

    public void unsetThrottle()
    {
        throttleInput = 0f;
    }

    public void setHandBrake()
    {
        handbrakeInput = 1f;
    }

    public void unsetHandBrake()
    {
        handbrakeInput = 0f;
    }

    public void setSteerValue(float value)
    {
        steerInput = value;
    }

    public void setDirection(bool forward)
    {
        forwardDirection = forward;
    }
}

public class SoundController : MonoBehaviour
{
    public AudioSource startEngineSource;
    public AudioSource stopEngineSource;
    public float mainVolume = 1f;

    void Awake()
    {
        if (startEngineSource == null)
            startEngineSource = gameObject.AddComponent<AudioSource>();
        if (stopEngineSource == null)
            stopEngineSource = gameObject.AddComponent<AudioSource>();
    }
}
