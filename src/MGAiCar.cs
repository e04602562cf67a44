/*
 * Drives one AI road vehicle along waypoints taken from its current MGAiLane, switching between a
 * physics VehicleController near the main camera and an MGKinematicCarController farther away.
 * MainThreadUpdate and MainThreadFixedUpdate copy the rigidbody pose, speed and player data into
 * cached fields and set mIsDataUpdated. AiUpdate then works only from those caches: it projects
 * the waypoints and the player into the car's right/forward frame and computes throttle, brake and
 * steer in SetSteeringValues. It then weighs overtaking and lane changes and hands the inputs to
 * whichever controller is active through ApplyInput. Forward raycasts fill mPrecedingVehicle,
 * which caps the target speed and can trigger an overtake. SetActive resets this per-life state
 * and registers the car with the lane and MGAiScheduler.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using EVP;

/// <summary>
/// The rest of the AI logic reads only the cached pose fields (mPosition, mRotation, mForward,
/// mRight, mUp), not the transform.
/// </summary>
public class MGAiCar : MonoBehaviour, IRoadVehicle {
  [Header("Steering")]
  public float minWaypointDistance = 3.75f;
  /// <summary>
  /// mFrontAngle is lerped between these two by how slow the car is, and the car only throttles
  /// while the next waypoint is within half of it. At 2 m/s or less that is 130 degrees either
  /// side; at 7 m/s or more it is 10 degrees.
  /// </summary>
  public float minFrontAngle = 20f;
  public float maxFrontAngle = 260f;
  /// <summary>
  /// OnValidate keeps this at or below 360 - maxFrontAngle, which is the other end of the
  /// mBackAngle lerp.
  /// </summary>
  public float minBackAngle = 60f;
  /// <summary>
  /// Speeds between which speedPercent falls from 1 to 0. maxTurnSpeed also scales the speed cap
  /// before sharp waypoint turns.
  /// </summary>
  public float maxTurnSpeed = 7f;
  public float minTurnSpeed = 2f;
  /// <summary>
  /// Steer input moves at 2 / maxSteerChangeTime per second, so a full swing from -1 to 1 takes
  /// this long. With 0.75 the rate is about 2.67 per second.
  /// </summary>
  public float maxSteerChangeTime = 0.75f;
  /// <summary>
  /// Both factors multiply GetMaxSpeed to get distances in metres, and apply only when there is no
  /// next waypoint.
  /// </summary>
  public float slowDownDistanceFactor = 1f;
  public float stopDistanceFactor = 0.5f;
  public float maxReverseDistance = 50f;
  
  [Header("Steering Sensitivity")]
  public float minSteerDecayFactor = 0.5f;
  public float maxSteerDecayFactor = 2f;
  public float minSteerSensitivitySpeed = 5f;
  public float maxSteerSensitivitySpeed = 15f;

  //PID Parameters
  private float mTargetSpeed = 5f;
  /// <summary>
  /// Accumulates steerRatio * deltaTime. It is reset on every activation, so the integral term
  /// starts from zero in each life.
  /// </summary>
  private float mErrorIntegral = 0f;
  public float integralWeight = 0f;
  public float derivativeWeight = 0f;
  public float proportionalWeight = 1f;
  private float mPrevError = 0f;
  private int mSampleCount = 0;

  /// <summary>
  /// While true the car brakes. Only SetWaypoint clears it, so the car waits until the lane
  /// supplies a new point.
  /// </summary>
  private bool mIsWaypointReached = true;
  public float mFrontAngle;
  private float mBackAngle;
  /// <summary>
  /// Computed in SetSteeringValues and copied to the active controller by ApplyInput.
  /// </summary>
  private float mThrottleInput, mBrakeInput, mSteerInput;
  private Vector3 mWaypointPosition;
  private Vector3 mNextWaypointPosition;
  private bool mHasNextWaypoint;

  [Header("Raycast")]
  public LayerMask raycastLayerMask;
  /// <summary>
  /// Local offset (right, up, forward) of the arc centre. Each forward ray starts raycastArcRadius
  /// out from this point in its own direction.
  /// </summary>
  public Vector3 raycastArcCenter;
  public float raycastArcRadius;
  /// <summary>
  /// Fan width grows from minRaycastAngle to maxRaycastAngle with |steer|, and the fan is shifted
  /// by maxRaycastOffset * steer.
  /// </summary>
  private float mRaycastAngle;
  private float mRaycastOffset;
  [Range(0,180)]
  public float maxRaycastAngle = 102f;
  [Range(0,180)]
  public float minRaycastAngle = 50f;
  public float maxRaycastDistance = 8f;
  public float minRaycastDistance = 3f;
  public float minRaycastSpeed = 4f;
  public float maxRaycastSpeed = 20f;
  [Range(0, 180)]
  public float maxRaycastOffset = 46f;
  /// <summary>
  /// The angle step divides by raycastCount - 1, so the fan needs at least two rays to spread.
  /// </summary>
  public int raycastCount = 5;
  private float mRaycastDistance;

  [Header("Overtaking")]
  public float minLaneDistanceToOvertake = 50f;
  public float minTimeToOvertake = 5f;
  public float minDistanceToReturnFactor = 8f;
  /// <summary>
  /// Gap in metres that must be free ahead of and behind the car in the target lane, and the
  /// half-length of the zone beside the player where lane changes are refused.
  /// </summary>
  public float minSpaceToOvertake = 20f;

  [Header("Speed")]
  public float highestMaxSpeed = 20f;
  public float lowestMaxSpeed = 6f;
  /// <summary>
  /// Camera distance below which the engine audio source is enabled and restarted.
  /// </summary>
  public float audioActivationDistance = 40f;

  [Header("Other")]
  public float physicsActivationDistance = 50f;

  [Header("Sound")]
  public AudioSource audioSourcePrefab;
  private AudioSource mAudioSource;
  
  public MGAiLane CurrentLane;
  public GameObject leftIndicators;
  public GameObject rightIndicators;
  /// <summary>
  /// After EnableIndicators the blinker toggles whenever mIndicatorTimer exceeds this. Because the
  /// timer starts at the period, the first toggle comes on the next physics-mode update.
  /// </summary>
  public float indicatorPeriod = 1f;
  /// <summary>
  /// When set, the next start of IsEndingOvertake shows the left indicator instead of the right
  /// one. The flag is then cleared.
  /// </summary>
  protected bool mRevertIndicator = false;
  /// <summary>
  /// Lane-change blinking stops after 2 seconds. Other blinking stops when the path straightens or
  /// the steering turns the other way.
  /// </summary>
  protected bool mLaneChangeIndicator = false;
  private GameObject currentIndicators = null;
  private float mIndicatorTimer = 0f;
  private float mTotalIndicatorTimer = 0f;
  private bool mIsActive = false;

  private bool mIsLaneAccessDenied = false;
  private bool mStartTimerOn = false;
  private float mStartTimer = 0f;

  public float PreviousLaneDist { get; set; }
  public float CurrentLaneDistance { get; set; }
  public Vector3 lockPosition;

  private IRoadVehicle mPrecedingVehicle;

  public bool IsActive {
    get { return mIsActive; }
  }

  /// <summary>
  /// Setting true denies access at once and cancels any pending release. Setting false does not
  /// clear the flag directly: it starts mStartTimer, and AiUpdate clears the flag after more than
  /// 0.5 s of accumulated time. Setting false while not denied does nothing.
  /// </summary>
  public bool LaneAccessDenied {
    get {
      return mIsLaneAccessDenied;
    }

    set {
      if (value)	{
        mStartTimer = 0f;
        mStartTimerOn = false;
        mIsLaneAccessDenied = true;
      } else if (mIsLaneAccessDenied) {
        mStartTimerOn = true;
      }
    }
  }

  private bool mIsOvertaking = false;
  private bool mIsEndingOvertake = false;
  private IRoadVehicle mOvertakenVehicle;

  /// <summary>
  /// Switching from false to true turns on the left indicator in lane-change mode.
  /// </summary>
  public bool IsOvertaking {
    get {
      return mIsOvertaking;
    }

    set {
      if (value && !IsOvertaking) {
        EnableIndicators(true, true); 
      }

      mIsOvertaking = value;
    }
  }

  /// <summary>
  /// Switching from false to true shows the right indicator, or the left one if mRevertIndicator is
  /// set, then consumes that flag.
  /// </summary>
  public bool IsEndingOvertake {
    get {
      return mIsEndingOvertake;
    }
    set {
      if (value && !mIsEndingOvertake) {
        EnableIndicators(mRevertIndicator, true);
        mRevertIndicator = false;
      }
      
      mIsEndingOvertake = value;
    }
  }

  private Rigidbody mRigidbody;
  private VehicleController mCarController;
  private MGKinematicCarController mKinematicController;
  /// <summary>
  /// Set by OnCollisionEnter. SetSteeringValues brakes until this vehicle is more than
  /// mCollisionDistance + 2 metres away.
  /// </summary>
  private IRoadVehicle mCollidingVeh = null;
  private float mCollisionDistance;
  private float mMaxSpeed;
  private bool mIsKinematic;
  /// <summary>
  /// Refreshed in MainThreadUpdate from the rigidbody velocity magnitude in physics mode, or from
  /// the kinematic controller otherwise.
  /// </summary>
  public float mSpeed;

  public bool IsKinematic {
    get {
      return mIsKinematic;
    }
  }

  public float Speed {
    get {
      return mSpeed;
    }
  }

  [HideInInspector]
  public bool isProtected = false;

  public bool cityOnly;

  private Vector3 mPosition;
  private Quaternion mRotation;
  private Vector3 mForward;
  private Vector3 mRight;
  private Vector3 mUp;

  /// <summary>
  /// Logistic curve: 0.5 at kneePosition, approaching 1 above it and 0 below, with decayFactor
  /// setting the steepness. At arg = kneePosition the denominator is exp(0) + 1 = 2.
  /// </summary>
  private float Sigma(float arg, float decayFactor, float kneePosition) {
    return 1f / (Mathf.Exp(-decayFactor * (arg - kneePosition)) + 1f);
  }

  [Header("Trailers")]
  public bool hasTrailer = false;
  public MGAiTrailer[] availableTrailers;
  private MGAiTrailer mCurrentTrailer;
  public Transform trailerConnectionPoint;
  private HingeJoint mTrailerJoint;

  /// <summary>
  /// True only while trailers are enabled and the hinge joint exists, which SetActive decides per
  /// activation.
  /// </summary>
  public bool HasTrailer {
    get {
      return hasTrailer && jointInit;
    }
  }

  [Range(0f, 1f)]
  public float trailerProbability = 0.4f;

  [Header("Random color")]
  public bool hasRandomColor;
  public MeshRenderer[] randomColorRenderers;
  public string colorFieldName = "_Color";

  private bool jointInit = false;

  /// <summary>
  /// Activation may attach a trailer, recolours the car, resets the controller and overtaking
  /// state, and logs in with MGAiScheduler. Deactivation hides the trailer and logs out of the
  /// lane, its crossroad and the scheduler. Repeated calls with the same value return at once.
  /// </summary>
  public virtual void SetActive(bool active) {
    if (active == mIsActive) {
      return;
    }

    mIsActive = active;

    if(active) {
      // Trailers are attached only on one-way roadways, with probability trailerProbability. This
      // check dereferences CurrentLane, so the lane must be set before activating a
      // trailer-capable car.
      if (hasTrailer && this.CurrentLane.parentRoadway != null && !this.CurrentLane.parentRoadway.bidirectional
        && Random.Range(0f, 1f) < trailerProbability) {

        // The hinge joint and the trailer are each created once and then reused on later
        // activations.
        if (mTrailerJoint == null) {
          mTrailerJoint = gameObject.AddComponent<HingeJoint>();
          // Hinge anchor in this car's local space, at the connection point, swinging about the
          // vertical axis.
          mTrailerJoint.anchor = transform.InverseTransformPoint(trailerConnectionPoint.position);
          mTrailerJoint.axis = Vector3.up;
          mTrailerJoint.enableCollision = true;
          mTrailerJoint.useSpring = true;

          JointSpring spr = new JointSpring();
          spr.spring = 150000f;
          mTrailerJoint.spring = spr;
          jointInit = true;
        }

        if (mCurrentTrailer == null) {
          mCurrentTrailer = Instantiate(availableTrailers[Random.Range(0, availableTrailers.Length)]);
          mCurrentTrailer.ConnectedTruck = this;
        }

        mCurrentTrailer.transform.rotation = transform.rotation;
        // (trailer origin - connector) is the offset from the trailer's connector to its origin.
        // Adding it to the connection point puts the connector exactly on the connection point.
        mCurrentTrailer.transform.position = trailerConnectionPoint.position +
          (mCurrentTrailer.transform.position - mCurrentTrailer.truckConnector.position);

        mCurrentTrailer.Rigidbody.centerOfMass = Vector3.zero;

        mCurrentTrailer.gameObject.SetActive(true);
        mTrailerJoint.connectedBody = mCurrentTrailer.GetComponent<Rigidbody>();
      } else if (mTrailerJoint != null) {
        Destroy(mTrailerJoint);
        jointInit = false;
      }

      //random color
      if(hasRandomColor){
        for(int i = 0; i < randomColorRenderers.Length; i++) {
          // Reading Renderer.material gives the renderer its own material instance, so each car
          // gets its own random colour.
          randomColorRenderers[i].material.SetColor(colorFieldName, new Color(Random.Range(0f, 1f), Random.Range(0f, 1f), Random.Range(0f, 1f), 1f));
        }
      }

      // Clearing the PID history and overtaking links stops a recycled car from steering or
      // overtaking based on its previous life.
      mErrorIntegral = 0f;
      mPrevError = 0f;
      mSampleCount = 0;
      IsOvertaking = false;
      IsEndingOvertake = false;
      mPrecedingVehicle = null;
      mOvertakenVehicle = null;      
      mCollidingVeh = null;
      mIsWaypointReached = false;
      // Zeroing the distance keeps a stale value from the previous life from tripping the > 200
      // deactivation in MainThreadUpdate.
      waypointDist=0f;

      // The field is written directly, bypassing the LaneAccessDenied setter.
      mIsLaneAccessDenied = false;
      DisableIndicators();

      MGAiScheduler.LogAiCar(this);
    } else {
      if (hasTrailer && mCurrentTrailer != null) {
        mCurrentTrailer.gameObject.SetActive(false);
      }

      if (CurrentLane != null) {
        CurrentLane.LogOutCar(this);
        CurrentLane.RemoveVehicleFromCrossroad(this);
      }

      MGAiScheduler.LogOutAiCar(this);
    }

    // CheckPhysics may have toggled the rigidbody, so the mode flag is resynchronised on every
    // state change.
    mIsKinematic = mRigidbody.isKinematic;

    if (gameObject.activeSelf != active) {
      gameObject.SetActive(active);
    }
  }

  /// <summary>
  /// Must run before the first activation. It caches components, picks a random top speed, caps
  /// reverse at 40 percent of it (for example 15 gives 6), creates the engine audio and subscribes
  /// to the horn event.
  /// </summary>
  public void Init() {
    mRigidbody = GetComponent<Rigidbody>();
    mCarController = GetComponent<VehicleController>();
    mKinematicController = GetComponent<MGKinematicCarController>();

    mMaxSpeed = Random.Range(lowestMaxSpeed, highestMaxSpeed);
    mCarController.maxSpeedForward = 
        mKinematicController.maxSpeedForward =  mMaxSpeed;
    mCarController.maxSpeedReverse =
        mKinematicController.maxSpeedReverse = 0.4f*mMaxSpeed;
    mKinematicController.maxSteeringAngle = mCarController.maxSteerAngle;

    mAudioSource = GameObject.Instantiate<AudioSource>(audioSourcePrefab);
    mAudioSource.transform.position = transform.position;
    mAudioSource.transform.SetParent(transform);
    TruckEvents.OnSoundHorn += OnSoundHorn;

    mCarController.Init();
  }

  private void DisableIndicators() {
    if(leftIndicators != null) {
      leftIndicators.SetActive(false);
    }
    
    if(rightIndicators != null) {
      rightIndicators.SetActive(false);
    }

    currentIndicators = null;
  }

  /// <summary>
  /// Only selects which side blinks and resets the timers. MainThreadUpdate does the actual
  /// blinking.
  /// </summary>
  private void EnableIndicators(bool left, bool laneChange = false) {
    if(left) {
      currentIndicators = leftIndicators;
    } else {
      currentIndicators = rightIndicators;
    }

    mIndicatorTimer = indicatorPeriod;
    mTotalIndicatorTimer = 0f;
    mLaneChangeIndicator = laneChange;
  }

  /// <summary>
  /// Chooses physics or kinematic mode by distance to Camera.main, and transfers speed between the
  /// controllers on each switch. Without a main camera, neither mode, audio nor trailer wheels
  /// change.
  /// </summary>
  private void CheckPhysics() {
    Camera cam = Camera.main;
    if (cam != null) {
      float camDist = Vector3.Distance(cam.transform.position, transform.position);
      if (camDist < physicsActivationDistance) {
        
        if(mIsKinematic) {
          for(int i = 0; i < mCarController.wheels.Length; i++) {
            mCarController.wheels[i].wheelCollider.enabled = true;
          }
          
          mRigidbody.isKinematic = false;
          mCarController.enabled = true;
          // Carries the kinematic speed over as a forward velocity so the car does not stop dead
          // on switching to physics.
          mRigidbody.velocity = transform.forward * mKinematicController.Speed;
          mKinematicController.enabled = false;
          mIsKinematic = false;

          if (mCurrentTrailer != null) {
            mCurrentTrailer.Rigidbody.isKinematic = false;
          }

          // Pushes the current inputs right away so the newly enabled controller does not start
          // from stale values.
          ApplyInput();
        }
      } else {
        if(!mIsKinematic) {
          // Seeds the kinematic controller with the physics speed before disabling the rigidbody
          // simulation.
          mKinematicController.InitSpeed(Speed);
          mCarController.enabled = false;
          mRigidbody.isKinematic = true;
          mKinematicController.enabled = true;

          for (int i = 0; i < mCarController.wheels.Length; i++) {
            mCarController.wheels[i].wheelCollider.enabled = false;
          }

          mIsKinematic = true;

          if(mCurrentTrailer != null) {
            mCurrentTrailer.Rigidbody.isKinematic = true;
          }

          ApplyInput();
        }
      }
      physicsOn = !mIsKinematic;

      //audio
      if (camDist < audioActivationDistance) {
        if (!mAudioSource.enabled) {
          mAudioSource.enabled = true;
          mAudioSource.Play();
        }
      } else if (mAudioSource.enabled){
        mAudioSource.enabled = false;
      }

      if(mCurrentTrailer != null) {
        // Trailer wheel updates use a fixed 50 m radius, independent of physicsActivationDistance.
        mCurrentTrailer.updateWheels = camDist < 50f;
      }
    }
  }

  /// <summary>
  /// Copies the inputs to whichever controller is active. The kinematic controller also gets the
  /// lane tangent at CurrentLaneDistance and the waypoint, so without a lane spline it is left
  /// unchanged.
  /// </summary>
  private void ApplyInput() {
    if (mIsKinematic) {
      if (CurrentLane == null || CurrentLane.linearSpline == null) {
        return;
      }

      mKinematicController.throttle = mThrottleInput;
      mKinematicController.brake = mBrakeInput;
      mKinematicController.steer = mSteerInput;
      mKinematicController.splineDir = CurrentLane.linearSpline.GetTangentByDistance(CurrentLaneDistance);
      mKinematicController.WaypointPos = mWaypointPosition;
    } else {
      mCarController.throttleInput = mThrottleInput;
      mCarController.brakeInput = mBrakeInput;
      mCarController.steerInput = mSteerInput;
    }
  }

  public float CurrentSpeedLimit { get; set; }

  /// <summary>
  /// Decides throttle, brake and steer in order of priority. A predicted near miss with the player,
  /// a recent collision or having no lane each force full braking and return early. After that come
  /// the speed caps, waypoint tracking, steering, throttle gating, obstacle braking and the raycast
  /// range for the next CheckRaycasts.
  /// </summary>
  private void SetSteeringValues(float deltaTime) {
    // Applies only when the player is at nearly the same height, ahead, and more than 3 m to the
    // side.
    if(Mathf.Abs((mPosition - mPlayerPosition).y) < 1f && 
        Vector3.Dot(mForward, mPlayerPosition - mPosition) > 0
        && Mathf.Abs(Vector3.Dot(mRight,mPlayerPosition - mPosition)) > 3) {

      Vector3 relVelocity = (mPlayerVelocity - GetVelocity());
      Vector3 relDistance = (mPosition - mPlayerPosition);
      // Time of closest approach. Example: the player is 15 m ahead and 10 m/s slower, so (-15 *
      // -10) / 100 = 1.5 s. If the paths would then be under 3.5 m apart sideways, the car brakes.
      // With zero relative velocity, relT is NaN or infinite and the range test fails.
      float relT = Vector3.Dot(relDistance, relVelocity) / relVelocity.sqrMagnitude;
      if (relT > 0 && relT < 2f) {
        float minDistance = Mathf.Abs(Vector3.Dot(mRight, (mPlayerPosition + mPlayerVelocity * relT) -
            (GetPosition() + GetVelocity() * relT)));
        if (minDistance < 3.5f) {
          mThrottleInput = 0;
          mBrakeInput = 1;
          return;
        }
      }
    }

    if(mCollidingVeh != null) {
      if(Vector3.Distance(mCollidingVeh.GetPosition(), mPosition) > mCollisionDistance + 2) {
        mCollidingVeh = null;
      } else {
        mThrottleInput = 0;
        mBrakeInput = 1;
        mSteerInput = 0;
        return;
      }
    }

    if(CurrentLane == null) {
      mThrottleInput = 0;
      mBrakeInput = 1;
      mSteerInput = 0;
      return;
    }
    if (CurrentLane != null) {
      // Target speed is the smallest of own max, the speed limit, 13 on single-lane or
      // roadway-less lanes, and the preceding vehicle's speed along our heading. Example: max 18,
      // limit 25, one lane, leader at 9 gives 9.
      float calculatedTargetSpeed = Mathf.Min(mMaxSpeed, CurrentSpeedLimit);

      if(CurrentLane.parentRoadway == null || CurrentLane.parentRoadway.laneCount == 1) {
        calculatedTargetSpeed = Mathf.Min(calculatedTargetSpeed, 13);
      }

      IRoadVehicle precedingVeh = mPrecedingVehicle;
      if (precedingVeh != null) {
        calculatedTargetSpeed = Mathf.Min(calculatedTargetSpeed, Vector3.Dot(precedingVeh.GetVelocity(), mForward));
      }

      mKinematicController.maxSpeedForward =
          mCarController.maxSpeedForward = calculatedTargetSpeed;
    }

    // Asks the lane for the next point. mIsWaypointReached stays true, and the car brakes, until
    // SetWaypoint supplies one.
    if (waypointDist < minWaypointDistance || localWaypointPos.y < 0) {
      mIsWaypointReached = true;
      //calculate next waypoint
      CurrentLane.SetNextPoint(this, deltaTime);
    }

    // 1 at or below minTurnSpeed and 0 at or above maxTurnSpeed. With defaults, 4.5 m/s gives 0.5
    // and a front angle of 140 degrees.
    float speedPercent = Mathf.Max(0, Mathf.Min(1, 1f - (Speed - minTurnSpeed) / (maxTurnSpeed - minTurnSpeed)));
    mFrontAngle = Mathf.Lerp(minFrontAngle, maxFrontAngle, speedPercent);
    mBackAngle = Mathf.Lerp(minBackAngle, 360 - maxFrontAngle, speedPercent);

    // Sine of the bearing to the waypoint, in -1..1. For example, 3 m right and 4 m ahead gives
    // 0.6. Below 1 m distance the raw lateral offset is used.
    float steerRatio = localWaypointPos.x / Mathf.Max(1, localWaypointPos.magnitude);
    float absSteerRatio = Mathf.Abs(steerRatio);

    mErrorIntegral += steerRatio * deltaTime;
    float derivative = (steerRatio - mPrevError) / deltaTime;
    mPrevError = steerRatio;

    // Tiny errors below 0.01 are treated as straight ahead so the wheel relaxes to centre.
    if (absSteerRatio > 0.01f) {
      mSteerInput = Mathf.MoveTowards(mSteerInput,
        proportionalWeight * steerRatio + integralWeight * mErrorIntegral + derivativeWeight * derivative,
        deltaTime / maxSteerChangeTime * 2);
    } else {
      mSteerInput = Mathf.MoveTowards(mSteerInput, 0, deltaTime / maxSteerChangeTime * 2);
    }



    if (mIsWaypointReached || mIsLaneAccessDenied || CurrentLane == null) {
      mThrottleInput = 0;
      mBrakeInput = 1;
      mSteerInput = Mathf.MoveTowards(mSteerInput, 0, deltaTime / maxSteerChangeTime * 2);
    } else {

      //limit speed based on next waypoint dot
      if (mHasNextWaypoint) {
        // Alignment of our heading with the next segment, clipped at 0. Below 0.7 the speed is
        // capped at maxTurnSpeed * (0.2 + dot^2): 3.15 at dot 0.5 with defaults, and 1.4 at dot 0.
        float nextDot = Mathf.Max(0f, Vector3.Dot(mForward, (mNextWaypointPosition - mWaypointPosition).normalized));
        if (nextDot < 0.7f) {
          mCarController.maxSpeedForward = mKinematicController.maxSpeedForward = 
              Mathf.Min(mKinematicController.maxSpeedForward, maxTurnSpeed * (0.2f + nextDot * nextDot));
        }
      }

      //limit speed based on blocked to unblocked section
      if (CurrentLane.primaryLanes.Count > 0) {
        // On lanes with primary lanes, the stretch between the block and unlock points is driven
        // at no more than 70 percent of GetMaxSpeed.
        float blockDist = CurrentLane.linearSpline.TFToDistance(CurrentLane.minTfToBlock);
        float unlockDist = CurrentLane.linearSpline.TFToDistance(CurrentLane.minTfToUnlock);

        if (CurrentLaneDistance > blockDist && CurrentLaneDistance < unlockDist) {
          mCarController.maxSpeedForward = mKinematicController.maxSpeedForward = Mathf.Min(mKinematicController.maxSpeedForward, 0.7f * GetMaxSpeed());
        }
      }

      // Angle between straight ahead and the following waypoint. The car throttles only when this
      // is inside half the front angle, and otherwise brakes.
      float waypointAngle = Vector2.Angle(Vector2.up, localNextWaypointPos);
      frAng = waypointAngle;

      if (waypointAngle < 0.5f * mFrontAngle) {
        mThrottleInput = 1;
        mBrakeInput = 0;
      } else {
        mThrottleInput = 0;
        mBrakeInput = 1;
      }

      if (!mHasNextWaypoint || mIsLaneAccessDenied) {
        // Approaching a final waypoint, throttle scales down linearly inside slowDownDistance.
        // Inside stopDistance the car brakes while faster than a linear ramp to zero. Example: max
        // 14 gives 14 m and 7 m, and at 3.5 m anything above 7 m/s brakes.
        float slowDownDistance = slowDownDistanceFactor * GetMaxSpeed();
        float stopDistance = stopDistanceFactor * GetMaxSpeed();

        if (waypointDist < slowDownDistance) {
          mThrottleInput *= waypointDist / slowDownDistance;
        }

        if (waypointDist < stopDistance) {
          float targetSpeedToStop = waypointDist / stopDistance * GetMaxSpeed();
          if (Speed > targetSpeedToStop) {
            mThrottleInput = 0f;
            mBrakeInput = 1f;
          }
        }
      }
    }

    if (mIsRaycastHit) {
      IRoadVehicle precedingVeh = mPrecedingVehicle;
      // A hit that produced no vehicle means an obstacle, so the car brakes. An AI vehicle ahead
      // is already handled by the speed cap above.
      if (precedingVeh == null) {
        mThrottleInput = 0;
        mBrakeInput = 1;
      } else {
        if (precedingVeh.IsPlayer()) {
          // The player ahead but angled more than 10 degrees away within 14 m, for example
          // crossing or turning, also forces braking.
          if (Vector3.Angle(GetForward(), precedingVeh.GetForward()) > 10f && mRaycastHitDistance < 14) {
            mThrottleInput = 0;
            mBrakeInput = 1;
          }
        }
      }
    }

    // More than 30 percent over the current cap brakes. Both controllers share the same cap, so
    // either one could be read here.
    if (Speed > 1.3f * mKinematicController.maxSpeedForward) {
      mThrottleInput = 0;
      mBrakeInput = 1;
    }

    // Example: steer 0.5 gives a 76-degree fan shifted 23 degrees.
    mRaycastAngle = Mathf.Lerp(minRaycastAngle, maxRaycastAngle, Mathf.Abs(mSteerInput));
    mRaycastOffset = maxRaycastOffset * mSteerInput;

    if (!mIsRaycastHit) {
      if (!IsOvertaking) {
        // Clear road and not overtaking: reach grows with the square of speed. At 12 m/s this is
        // (8/16)^2 = 0.25, so 3 + 5 * 0.25 = 4.25 m. While overtaking, or while blocked on a
        // one-way road, the reach stays unchanged.
        float distpercent = Mathf.Clamp01((Speed - minRaycastSpeed) / (maxRaycastSpeed - minRaycastSpeed));
        mRaycastDistance = minRaycastDistance + (maxRaycastDistance - minRaycastDistance) * distpercent * distpercent;
      }
    } else if (CurrentLane != null) {
      if (CurrentLane.parentRoadway == null || CurrentLane.parentRoadway.bidirectional) {
        mRaycastDistance = Mathf.Lerp(minRaycastDistance, maxRaycastDistance,
          ((Speed - minTurnSpeed) / (maxTurnSpeed - minTurnSpeed)));
      }
    }
  }

  /// <summary>
  /// Throttle not negative: casts the forward fan and accepts the first ray whose hit lies near the
  /// car's own path, setting mPrecedingVehicle and mRaycastHitDistance for SetSteeringValues and
  /// CheckOvertake. Otherwise a single reverse ray is cast.
  /// </summary>
  private void CheckRaycasts() {
    if (CurrentLane == null) {
      return;
    }

    if (mThrottleInput >= 0) {
      RaycastHit hit = new RaycastHit();
      for (int i = 0; i < raycastCount; ++i) {
        // Evenly spaced angles centred on the offset. Five rays over 76 degrees with no offset
        // give -38, -19, 0, 19 and 38.
        float angle = i * (mRaycastAngle / (raycastCount - 1)) - 0.5f * mRaycastAngle + mRaycastOffset;

        Vector3 raycastDir = Quaternion.AngleAxis(angle, mUp) * mForward;
        Vector3 raycastArcCenterPos = mPosition + raycastArcCenter.x * mRight + raycastArcCenter.y * mUp + raycastArcCenter.z * mForward;
        Vector3 raycastStartPos = raycastArcCenterPos + raycastDir * raycastArcRadius;
        mIsRaycastHit = Physics.Raycast(raycastStartPos, raycastDir, out hit, mRaycastDistance, raycastLayerMask, QueryTriggerInteraction.Collide);

        if (mIsRaycastHit) {
          // Vehicles are identified through the parent of the hit collider, so parentless
          // colliders are skipped.
          if(hit.collider.transform.parent == null) {
            mIsRaycastHit = false;
            continue;
          }
          IRoadVehicle precedingVeh = mPrecedingVehicle = hit.collider.transform.parent.gameObject.GetComponent<IRoadVehicle>();
          if (precedingVeh != null) {
            mRaycastHitDistance = Vector3.Distance(hit.point, mPosition);

            Vector3 nextVec = mNextWaypointPosition - mPosition;
            Vector3 currVec = mWaypointPosition - mPosition;
            Vector3 transferVec = mNextWaypointPosition - mWaypointPosition;

            Vector3 postionToHitPointVec = hit.point - mPosition;

            // Projects the hit onto the chord to the next waypoint to get t in 0..1, then
            // evaluates the quadratic Bezier with control points position, waypoint and next
            // waypoint.
            float t = Vector3.Dot(postionToHitPointVec, nextVec.normalized) / nextVec.magnitude;
            t = Mathf.Clamp01(t);

            Vector3 pathPoint = ((1 - t) * (mPosition + t * currVec)) + (t * (mWaypointPosition + t * transferVec));
            float pathDist = Vector3.Distance(pathPoint, hit.point);

            // The Bezier derivative 2(W-P) + 2t((N-W)-(W-P)) gives the direction along the path.
            // rightDist is the part of the hit offset perpendicular to it.
            Vector3 pathTangent = 2 * t * (transferVec - currVec) + (mWaypointPosition - mPosition) + (currVec);
            pathTangent.Normalize();

            postionToHitPointVec = hit.point - pathPoint;
            float rightDist = (postionToHitPointVec - pathTangent * Vector3.Dot(postionToHitPointVec, pathTangent)).magnitude;

            debugPathPoint = pathPoint;
            debugHitPoint = hit.point;
            debugPathDist = pathDist;
            debugTangent = pathTangent;
            debugRightDist = rightDist;

            // Hits more than 2.5 m off the predicted path, such as traffic in another lane, are
            // dropped and the next ray is tried.
            if(rightDist > 2.5f) {
              mIsRaycastHit = false;
              mPrecedingVehicle = null;
              continue;
            }
          }

          // Any accepted hit, whether a vehicle or not, ends the scan, so rays earlier in the fan
          // take precedence.
          break;
        }


      }

      if (!mIsRaycastHit) {
        mPrecedingVehicle = null;
      }

      IRoadVehicle precedingVehicle = mPrecedingVehicle;
      if (precedingVehicle != null) {
        // On one-way or roadway-less lanes, the leader is dropped unless it is ahead, within 1.5x
        // the hit distance forward, within 5 m sideways and within 3x the hit distance overall.
        if(CurrentLane.parentRoadway == null || !CurrentLane.parentRoadway.bidirectional) {
          Vector3 relPos = precedingVehicle.GetPosition() - mPosition;
          float forwardDist = Vector3.Dot(mForward, relPos);
          float rightDist = Mathf.Abs(Vector3.Dot(mRight, relPos));
          if (forwardDist < 0 || forwardDist > 1.5f * mRaycastHitDistance ||
              rightDist > 5 || Vector3.Distance(mPosition, precedingVehicle.GetPosition()) > 3 * mRaycastHitDistance) {
            mPrecedingVehicle = null;
          }
        }
      } else if (mIsRaycastHit) {
        // A non-vehicle hit keeps the ray's own hit distance, measured from the ray start.
        mRaycastHitDistance = hit.distance;
      }
    } else {
      // The reverse ray is defined in local space, and its length is the magnitude of the
      // direction vector. It does not update mPrecedingVehicle.
      Vector3 raycastStartPos = transform.TransformPoint(revRaycast.position);
      Vector3 raycastDir = transform.TransformDirection(revRaycast.direction.normalized);

      RaycastHit hit = new RaycastHit();
      mIsRaycastHit = Physics.Raycast(raycastStartPos, raycastDir, out hit, revRaycast.direction.magnitude, raycastLayerMask, QueryTriggerInteraction.Collide);
    }
  }

  /// <summary>
  /// On one-way roadways: a car sitting in the left lane and not overtaking returns right when
  /// there is room. A lane without valid connections forces a move left, with the left indicator
  /// because of mRevertIndicator.
  /// </summary>
  private void CheckLaneChange() {
    if(CurrentLane.parentRoadway != null && !CurrentLane.parentRoadway.bidirectional) {
      if(!IsOvertaking && !IsEndingOvertake && CurrentLane.IsLeft) {
        if (CanChangeLane(false)) {
          IsEndingOvertake = true;
          CurrentLane.parentRoadway.ChangeLane(this, false);
        }
      } else if(!CurrentLane.HasValidConnections) {
        if(CanChangeLane(true)) {
          mRevertIndicator = true;
          IsEndingOvertake = true;
          CurrentLane.parentRoadway.ChangeLane(this, true);
        } 
      }
    }
  }

  private void CheckOvertake() {
    // Within 50 m of the lane end the overtake is cancelled. The car snaps to the nearest lane by
    // projection and places itself one second of travel, Speed metres, ahead of its projected
    // distance.
    float distToEnd = CurrentLane.linearSpline.Length - CurrentLaneDistance;
    if(IsOvertaking && distToEnd < 50) {
      IsOvertaking = false;
      float previousLaneDist;
      CurrentLane = MGNavigation.GetClosestLaneByProjection(mPosition, CurrentLane.parentRoadway.lanes, out previousLaneDist, true, false);
      CurrentLaneDistance = previousLaneDist + Speed;
    }

    IRoadVehicle precedingVeh = mPrecedingVehicle;
    if (precedingVeh != null) {
      if(CurrentLane.parentRoadway != null && !CurrentLane.parentRoadway.bidirectional){
        if (!IsOvertaking) { //if not already overtaking
          // Overtakes only a leader slower than 90 percent of the limit and 85 percent of our own
          // max, that is not itself overtaking, with more than 200 m of lane left.
          if (!IsEndingOvertake && precedingVeh.GetSpeed() < 0.9f * CurrentSpeedLimit && 
            precedingVeh.GetSpeed() < 0.85f * mMaxSpeed && !precedingVeh.IsOvertakingVehicle() &&
              distToEnd > 200) {//overtake if its moving too slow             
            float rightDist = Vector3.Dot(mRight, precedingVeh.GetPosition() - mPosition);
            float dot = Vector3.Dot(mForward, precedingVeh.GetForward());
            // Returns when the leader is more than half a lane to our right or heading differs by
            // roughly 26 degrees or more (dot below 0.9).
            if (rightDist > 0.5f * CurrentLane.parentRoadway.laneSeparation || dot < 0.9f) {
              return;
            }

            if (CanChangeLane(true)) {
              IsOvertaking = true;
              mOvertakenVehicle = precedingVeh;
              //add a new waypoint next to current waypoint
              CurrentLane.SetNextPoint(this, 0.1f);
            }
          }
        } else if(mOvertakenVehicle != null) { //diasble overtake if overtaken vehicle is in front
          Vector3 overtakenPos = mOvertakenVehicle.GetPosition();
          // The overtake ends once the passed vehicle is more than 30 m behind along our heading
          // and the right side is clear.
          if (Vector3.Dot(mForward, mPosition - overtakenPos) > 30 && CanChangeLane(false)) {
            IsOvertaking = false;
            mOvertakenVehicle = null;
            IsEndingOvertake = true;
          }
        }
      }
    }
  }

  /// <summary>
  /// Checks the player zone, then the gap in the target lane.
  /// </summary>
  private bool CanChangeLane(bool left) {
    if (CurrentLane.parentRoadway == null) {
      return false;
    }

    int sign = left ? -1 : 1;

    //if change lane in front of player, delay lane change
    float relX = sign * localPlayerPos.x;
    if (localPlayerPos.y > -minSpaceToOvertake && localPlayerPos.y < minSpaceToOvertake &&
        relX > 0.5f * CurrentLane.parentRoadway.laneSeparation &&
        relX < 1.5f * CurrentLane.parentRoadway.laneSeparation) {
      return false;
    }

    // While overtaking, moving right targets CurrentLane itself. Otherwise the left or right
    // neighbour is the target.
    MGAiLane targetLane = !left && IsOvertaking ? CurrentLane : left ? CurrentLane.LeftLane : CurrentLane.RightLane;
    if (targetLane == null) {
      return false;
    }

    // A lane that cannot continue may move into a short left lane (under 2x minSpaceToOvertake)
    // without a gap check.
    if (left && targetLane.linearSpline.Length < 2 * minSpaceToOvertake
        && !CurrentLane.HasValidConnections) {
      return true;
    }

    // maxNeg tracks the nearest car behind and minPos the nearest car ahead, measured along our
    // heading. minPos starts at the target lane's length, so a target lane no longer than
    // minSpaceToOvertake with no car ahead fails.
    float maxNeg = float.MinValue;
    float minPos = targetLane.linearSpline.Length;

    for(int i = 0; i < targetLane.CarsOnLane.Count; i++) {
      MGAiCar other = targetLane.CarsOnLane[i];
      // Cars in the target lane that are overtaking or ending an overtake are skipped. Overtaking
      // cars logged on the lane right of the target are counted.
      if (other != this && !other.IsOvertaking && !other.IsEndingOvertake) {
        float dot = Vector3.Dot(mForward, other.mPosition - mPosition);

        if(dot < 0 && dot > maxNeg) {
          maxNeg = dot;
        }

        if (dot > 0 && dot < minPos) {
          minPos = dot;
        }
      }
    }

    if (targetLane.RightLane != null) {
      for (int i = 0; i < targetLane.RightLane.CarsOnLane.Count; i++) {
        MGAiCar other = targetLane.RightLane.CarsOnLane[i];
        if (other != this && other.IsOvertaking) {
          float dot = Vector3.Dot(mForward, other.mPosition - mPosition);
          if (dot < 0 && dot > maxNeg) {
            maxNeg = dot;
          }

          if (dot > 0 && dot < minPos) {
            minPos = dot;
          }
        }
      }
    }

    debugMin = maxNeg;
    debugMax = minPos;

    // Both gaps must exceed minSpaceToOvertake. With no car behind, maxNeg stays at float.MinValue
    // and passes.
    if (maxNeg < -minSpaceToOvertake && minPos > minSpaceToOvertake) {
      return true;
    }

    return false;
  }

  /// <summary>
  /// Stores the new waypoints and clears the reached flag. Any new waypoint also finishes an ending
  /// overtake.
  /// </summary>
  public void SetWaypoint(Vector3 waypoint, Vector3 nextWaypoint, bool hasNextWaypoint) {
    mPrevPos = mWaypointPosition;
    mWaypointPosition = waypoint;
    mNextWaypointPosition = nextWaypoint;
    mIsWaypointReached = false;
    mHasNextWaypoint = hasNextWaypoint;

    if (IsEndingOvertake) {
      IsEndingOvertake = false;
    }
  }

  /// <summary>
  /// Coroutine: after 2 s it activates the car and makes the current position the waypoint, so the
  /// next AiUpdate finds it reached and asks the lane for a real one.
  /// </summary>
  IEnumerator WaitAndSetActive() {
    yield return new WaitForSeconds(2f);
    SetActive(true);
    mWaypointPosition = transform.position;
    CurrentLaneDistance = 0;
  }

  #region sterring data update
  [Header("Debug")]
  public bool physicsOn = true;
  /// <summary>
  /// Maximum turn rate in degrees per second used by SimulateMovement.
  /// </summary>
  public float simulationRotationSpeed = 40f;
  public float debugDist;

  /// <summary>
  /// Planar distance to the current waypoint. Over 200 m deactivates the car in MainThreadUpdate.
  /// </summary>
  public float waypointDist;
  private Vector3 mPrevPos;
  /// <summary>
  /// Local coordinates: x along mRight and y along mForward. Height is ignored.
  /// </summary>
  public Vector2 localWaypointPos, localNextWaypointPos;

  public float frAng;
  private Vector3 mPlayerPosition;
  private Vector3 mPlayerVelocity;

  private bool mIsRaycastHit;
  private float mRaycastHitDistance;

  private Vector3 debugPathPoint;
  private Vector3 debugHitPoint;
  private Vector3 debugTangent;
  private float debugPathDist;
  private float debugRightDist;

  private float debugMin, debugMax;

  private Vector2 localPlayerPos;

  /// <summary>
  /// Handshake between the main-thread updates and AiUpdate. AiUpdate does nothing until it is set,
  /// and clears it afterwards.
  /// </summary>
  private bool mIsDataUpdated;
  private bool mIsGamePaused;

  /// <summary>
  /// Main-thread half of the loop: raycasts, distance deactivation, physics mode, fresh speed and
  /// pose, player data, audio volume (lerped from 0.5 at rest to 1 at top speed), and indicators or
  /// trailer following.
  /// </summary>
  public void MainThreadUpdate() {
    if (!IsActive) {
      return;
    }
    if(mIsActive) {
      CheckRaycasts();
    }
    if (waypointDist > 200f) {
      SetActive(false);
    }

    CheckPhysics();

    if (!mIsKinematic) {
      mSpeed = mRigidbody.velocity.magnitude;
    } else {
      mSpeed = mKinematicController.Speed;
    }

    mPosition = mRigidbody.position;
    mRotation = mRigidbody.rotation;

    mPlayerPosition = MGVehicleNavigator.vehiclePosition;
    mPlayerVelocity = MGVehicleNavigator.vehicleVelocity;

    if (mAudioSource.enabled) {
      mAudioSource.volume = Mathf.Lerp(0.5f, 1f, Speed / mMaxSpeed);
    }

    // Indicators blink only in physics mode. In kinematic mode they are switched off and the
    // trailer is moved rigidly behind the truck.
    if (!mIsKinematic) {
      if (currentIndicators != null) {
        mIndicatorTimer += Time.deltaTime;
        mTotalIndicatorTimer += Time.deltaTime;

        bool isCurrentIndicatorsLeft = currentIndicators == leftIndicators;
        GameObject indicatorTobeClosed = isCurrentIndicatorsLeft ? rightIndicators : leftIndicators;
        if (indicatorTobeClosed.activeSelf) {
          indicatorTobeClosed.SetActive(false);
        }
        if (mIndicatorTimer > indicatorPeriod) {
          currentIndicators.SetActive(!currentIndicators.activeSelf);
          mIndicatorTimer = 0;
        }
        if (!mLaneChangeIndicator) {
          // A turn indicator stops when the next segment lines up with our heading or the steering
          // swings to the other side.
          if (Vector3.Dot(mForward, (mNextWaypointPosition - mWaypointPosition).normalized) > 0.9999f ||
              (isCurrentIndicatorsLeft && mSteerInput > 0) || (!isCurrentIndicatorsLeft && mSteerInput < 0)) {
            DisableIndicators();
          }
        } else if (mTotalIndicatorTimer > 2f) {
          DisableIndicators();
        }
      } else if (CurrentLane != null && CurrentLane.parentRoadway == null && currentIndicators == null) {
        // On lanes without a roadway, a dot below 0.5 between the start and end tangents signals a
        // turn. Example: forward (0,0,1) to left (-1,0,0) gives a cross y of -1, so the left
        // indicator is shown.
        Vector3 currTangent = CurrentLane.linearSpline.GetTangent(1);
        Vector3 prevTangent = CurrentLane.linearSpline.GetTangent(0);

        if (Vector3.Dot(prevTangent, currTangent) < 0.5f) {
          EnableIndicators(Vector3.Cross(prevTangent, currTangent).y < 0f);
        }
      }
    } else {
      if(currentIndicators != null) {
        DisableIndicators();
      }

      if (HasTrailer) {
        mCurrentTrailer.Rigidbody.MoveRotation(transform.rotation);
        mCurrentTrailer.Rigidbody.MovePosition(trailerConnectionPoint.position +
            (mCurrentTrailer.transform.position - mCurrentTrailer.truckConnector.position));
      }
    }

    mIsDataUpdated = true;
  }

  /// <summary>
  /// Physics-step refresh of the cached pose only. Speed and player data wait for MainThreadUpdate.
  /// </summary>
  public void MainThreadFixedUpdate() {
    mPosition = mRigidbody.position;
    mRotation = mRigidbody.rotation;

    mIsDataUpdated = true;
  }

  private void RecalculateLocalCoordinates() {
    mForward = mRotation * Vector3.forward;
    mRight = mRotation * Vector3.right;
    mUp = mRotation * Vector3.up;

    Vector3 relPos = mWaypointPosition - mPosition;
    localWaypointPos.x = Vector3.Dot(mRight, relPos);
    localWaypointPos.y = Vector3.Dot(mForward, relPos);
    waypointDist = localWaypointPos.magnitude;

    relPos = mPlayerPosition - mPosition;
    localPlayerPos.x = Vector3.Dot(mRight, relPos);
    localPlayerPos.y = Vector3.Dot(mForward, relPos);

    relPos = mNextWaypointPosition - mPosition;
    localNextWaypointPos.x = Vector3.Dot(mRight, relPos);
    localNextWaypointPos.y = Vector3.Dot(mForward, relPos);

    // A next waypoint over 100 m from the current one in the local plane is replaced by a point 2
    // m beyond the current waypoint, so the throttle angle test uses that instead.
    if(Vector2.Distance(localWaypointPos, localNextWaypointPos) > 100) {
      localNextWaypointPos = localWaypointPos;
      localNextWaypointPos.y += 2;
    }
  }

  float accumulatedDeltaTime;
  /// <summary>
  /// Time accumulates across calls without fresh data, so steering rates and timers use the whole
  /// elapsed time once data arrives.
  /// </summary>
  public void AiUpdate(float deltaTime) {
    accumulatedDeltaTime += deltaTime;

    if (mIsDataUpdated) {
      RecalculateLocalCoordinates();

      debugDist = CurrentLaneDistance;

      if (mStartTimerOn) {
        mStartTimer += accumulatedDeltaTime;
        if (mStartTimer > 0.5f) {
          mStartTimer = 0f;
          mStartTimerOn = false;
          mIsLaneAccessDenied = false;
        }
      }

      SetSteeringValues(accumulatedDeltaTime);
      
      // Overtaking and lane changes run only for active cars on a roadway, and before ApplyInput
      // so their effects go out the same tick.
      if(mIsActive && CurrentLane != null && CurrentLane.parentRoadway != null) {
        CheckOvertake();
        CheckLaneChange();
      }
      ApplyInput();

      mIsDataUpdated = false;
      accumulatedDeltaTime = 0;
    }
  }

  /// <summary>
  /// Moves the cached pose, not the rigidbody, straight toward the waypoint at the current speed.
  /// It turns at most simulationRotationSpeed * deltaTime degrees (4 at 40 deg/s and 0.1 s), and
  /// only while the waypoint is over 1 m away and ahead.
  /// </summary>
  public void SimulateMovement(float deltaTime) {
    Vector3 hDir = mWaypointPosition - mPosition;
    Quaternion lookRot = mRotation;

    if (hDir.sqrMagnitude > 1f && Vector3.Dot(mForward, hDir) > 0f) {
      lookRot = Quaternion.RotateTowards(mRotation, Quaternion.LookRotation(hDir), simulationRotationSpeed * deltaTime);
    }

    mPosition = mPosition + deltaTime * mSpeed * hDir.normalized;
    mRotation = lookRot;

    RecalculateLocalCoordinates();
    SetSteeringValues(deltaTime);
    ApplyInput();
  }
  #endregion

  #region events
  /// <summary>
  /// Local-space ray origin and direction. The direction's length is the ray length.
  /// </summary>
  [System.Serializable]
  public class RaycastPoint {
    public Vector3 position;
    public Vector3 direction;
  }
  public RaycastPoint revRaycast;
  public RaycastPoint[] overtakeRaycastPoints;

  private void OnValidate() {
    if(minBackAngle > 360-maxFrontAngle) {
      minBackAngle = 360 - maxFrontAngle;
    }
  }

  /// <summary>
  /// Only contacts whose object lies ahead are recorded. The distance at impact sets how far the
  /// other vehicle must move away before the car drives again.
  /// </summary>
  private void OnCollisionEnter(Collision col) {
    if(Vector3.Dot(transform.forward, col.transform.position - transform.position) > 0) {
      if (col.collider.transform.parent != null) {
        mCollidingVeh = col.collider.transform.parent.GetComponent<IRoadVehicle>();
        if (mCollidingVeh != null) {
          mCollisionDistance = Vector3.Distance(transform.position, mCollidingVeh.GetPosition());
        }
      }
    }
  }

  /// <summary>
  /// A horn from the truck makes this car yield right when it is 0 to 80 m ahead of the truck and
  /// within 2 m of its centreline.
  /// </summary>
  private void OnSoundHorn(Vehicle truck) {
    if (!mIsActive) {
      return;
    }
    Vector3 relPos = truck.transform.InverseTransformPoint(mPosition);
    if (relPos.z < 80f && relPos.z > 0f && relPos.x > -2 && relPos.x < 2) {
      RequestLaneChange();
    }
  }
  #endregion

  #region interface functions

  public float GetMaxSpeed() {
    if(CurrentLane != null) {
      return Mathf.Min(CurrentSpeedLimit, mMaxSpeed);
    }
    return mMaxSpeed;
  }

  public float GetSpeed() {
    return Speed;
  }

  public float GetSteer() {
    return mSteerInput;
  }

  public Vector3 GetPosition() {
    return mPosition;
  }

  public Vector3 GetForward() {
    return mForward;
  }

  public bool IsWaiting() {
    return LaneAccessDenied;
  }

  /// <summary>
  /// Built from the scalar speed and the forward axis rather than from the rigidbody velocity.
  /// </summary>
  public Vector3 GetVelocity() {
    return GetSpeed() * mForward;
  }

  public Vector3 GetUp() {
    return mUp;
  }

  

  /// <summary>
  /// With room on the right: an overtaking car ends its overtake, and otherwise, on a one-way
  /// roadway, the car moves to the right lane.
  /// </summary>
  public void RequestLaneChange() {
    if (!IsEndingOvertake && CanChangeLane(false)) {
      if(IsOvertaking) {
        IsOvertaking = false;
        IsEndingOvertake = true;
      } else if(CurrentLane.parentRoadway != null && !CurrentLane.parentRoadway.bidirectional) {
        IsEndingOvertake = true;
        CurrentLane.parentRoadway.ChangeLane(this, false);
      }
    }
  }

  /// <summary>
  /// Includes the ending phase, so other cars keep treating this one as mid-manoeuvre until
  /// SetWaypoint clears it.
  /// </summary>
  public bool IsOvertakingVehicle() {
    return IsOvertaking || IsEndingOvertake;
  }

  public MGAiLane GetCurrentLane() {
    return CurrentLane;
  }

  public bool GetIsActive() {
    return IsActive;
  }

  /// <summary>
  /// AI cars report false. The player-specific braking in SetSteeringValues relies on this
  /// distinction.
  /// </summary>
  public bool IsPlayer() {
    return false;
  }
  #endregion
}
