/*
 * Drives a kinematic Rigidbody toward a waypoint set from outside. Each physics step, Calculate
 * snaps the waypoint onto the ground, updates a forward-only wheel speed from throttle, brake and
 * drag, and then moves and turns the body toward the waypoint. InitSpeed sets the starting speed
 * and runs one step at once, and Speed reports the result.
 */
using UnityEngine;

public class MGKinematicCarController : MonoBehaviour {
	private Rigidbody mRigidbody;
	
	public float maxSpeedForward;
	public float maxSpeedReverse;
	public float maxSteeringAngle;
	public float accelerationTime = 5f;
	public float maxSteerChangeTime = 2f;
	public float drag = 0.4f;
	public LayerMask groundMask;
	public float throttle;
	public float brake;
	public float steer;
	private float mSteer;
	
	public Vector3 splineDir;
	private Vector3 mWaypointPos;
	public Vector3 WaypointPos {
		get { return mWaypointPos; }
		set { mWaypointPos = value; }
	}
	
	public float motorWheelPos;
	private float mWheelSpeed;

	public Vector2 mSpeedXZ;
	private float mAngularSpeed;
	public float Speed {
		get { return mSpeedXZ.y; }
	}

	public void InitSpeed(float speed) {
		mWheelSpeed = speed;
		Calculate();
	}

	void FixedUpdate() {
		Calculate();
	}

	private void Calculate() {
		// The Rigidbody is fetched on first use, so Calculate also works when InitSpeed runs
		// before any FixedUpdate; without one it does nothing.
		if (mRigidbody == null) mRigidbody = GetComponent<Rigidbody>();
		if (mRigidbody == null) return;
		
		RaycastHit hitInfo;
		// Casts downward from 2 units above the waypoint, up to 2 units, and moves the waypoint to
		// the hit so the car follows the ground height.
		if (Physics.Raycast (mWaypointPos + 2 * transform.up, -3*transform.up, out hitInfo,
			2.0f, groundMask, QueryTriggerInteraction.Ignore)) {
			mWaypointPos = hitInfo.point;
		}

		// Full throttle reaches maxSpeedForward in accelerationTime seconds: with 20 and 5, speed
		// rises 4 units per second.
		mWheelSpeed += throttle * maxSpeedForward / accelerationTime * Time.deltaTime;
		mWheelSpeed = Mathf.Clamp(mWheelSpeed, 0, maxSpeedForward);
		// A brake of 1 aims for zero and 0.5 for half the speed, but each step drops at most
		// maxSpeedForward per second.
		mWheelSpeed = Mathf.MoveTowards(mWheelSpeed, (1 - brake) * mWheelSpeed, maxSpeedForward * Time.deltaTime);
		mWheelSpeed = Mathf.Clamp (mWheelSpeed, 0, maxSpeedForward);

		// With no throttle, drag removes a share of the speed each second: at speed 10 with drag
		// 0.4, that is 4 units per second.
		if (throttle < 0.01f) {
			float decel = drag * mWheelSpeed;
			float newSpeedMag = Mathf.Max (0, Mathf.Abs (mWheelSpeed) - decel * Time.deltaTime);
			mWheelSpeed = Mathf.Sign(mWheelSpeed) * newSpeedMag;
		}

		mSpeedXZ.y = mWheelSpeed;

		// The body moves only while the waypoint lies ahead of it, and stays put once the waypoint
		// is passed.
		if (Vector3.Dot (transform.forward, WaypointPos - mRigidbody.position) > 0) {
			mRigidbody.MovePosition (Vector3.MoveTowards (mRigidbody.position, WaypointPos, mWheelSpeed * Time.deltaTime));
			Vector3 toWaypoint = WaypointPos - mRigidbody.position;
			// Turns at most 60 degrees per second, and not at all within 1 unit of the waypoint.
			if (toWaypoint.sqrMagnitude > 1f && Vector3.Dot(transform.forward, toWaypoint) > 0) {
				mRigidbody.MoveRotation (Quaternion.RotateTowards (mRigidbody.rotation, Quaternion.LookRotation (toWaypoint), 60f * Time.deltaTime));
			}
		}

	}
}
