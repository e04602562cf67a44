/*
 * Switches a traffic light between green and red through a three-second yellow phase, toggling the
 * light objects and locking or unlocking the listed lanes. Init sets a state at once. ChangeLight
 * flips the index and starts WaitAndChangeLight, which updates isGreen only when the coroutine
 * ends.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class MGLights : MonoBehaviour {
	public bool isGreen = true;

	public GameObject[] greenObjects;
	public GameObject[] yellowObjects;
	public GameObject[] redObjects;

	public List<MGAiLane> lanes;

	/// <summary>
	/// 0 means green and 1 means red, matching GetLightObjectsByIndex. The value changes as soon as
	/// ChangeLight is called, before the transition finishes.
	/// </summary>
	private int mLightIndex;

	public void ChangeLight() {
		int currentColor = mLightIndex;
		mLightIndex++;
		if (mLightIndex > 1) {
			mLightIndex = 0;
		}
		StartCoroutine(WaitAndChangeLight(currentColor, mLightIndex));
	}

	public void Init(bool green) {
		// Turns off the opposite color and yellow, then shows the requested color, so no leftover
		// transition lights stay lit.
		GameObject[] startLights = green ? redObjects : greenObjects;
		GameObject[] endLights = green ? greenObjects : redObjects;

		for (int i = 0; i < startLights.Length; i++) {
			startLights[i].SetActive(false);
		}
		for (int i = 0; i < yellowObjects.Length; i++) {
			yellowObjects[i].SetActive(false);
		}
		for (int i = 0; i < endLights.Length; i++) {
			endLights[i].SetActive(true);
		}

		for (int i = 0; i < lanes.Count; i++) {
			lanes[i].LockedByLights = !green;
		}
		isGreen = green;
		mLightIndex = green ? 0 : 1;
	}

	IEnumerator WaitAndChangeLight(int currentLightIndex, int nextLightIndex) {
		GameObject[] lights = GetLightObjectsByIndex(currentLightIndex);
		// When leaving green, the green lights go off and the lanes lock before yellow appears, so
		// traffic is held for the whole yellow phase.
		if (isGreen) {
			for (int i = 0; i < lights.Length; i++) {
				lights[i].SetActive(false);
			}
			for (int i = 0; i < lanes.Count; i++) {
				lanes[i].LockedByLights = true;
			}
		}

		for (int i = 0; i < yellowObjects.Length; i++) {
			yellowObjects[i].SetActive(true);
		}

		yield return new WaitForSeconds(3);

		// When leaving red, red stays lit beside yellow, and the lanes unlock only after the wait.
		if (!isGreen) {
			for (int i = 0; i < lights.Length; i++) {
				lights[i].SetActive(false);
			}
			for (int i = 0; i < lanes.Count; i++) {
				lanes[i].LockedByLights = false;
			}
		}

		for (int i = 0; i < yellowObjects.Length; i++) {
			yellowObjects[i].SetActive(false);
		}

		lights = GetLightObjectsByIndex(nextLightIndex);
		for (int i = 0; i < lights.Length; i++) {
			lights[i].SetActive(true);
		}

		isGreen = nextLightIndex == 0;
	}

	/// <summary>
	/// Any index other than 0 or 1 gives null.
	/// </summary>
	private GameObject[] GetLightObjectsByIndex(int index) {
		switch (index) {
		case 0:
			return greenObjects;
		case 1:
			return redObjects;
		default:
			break;
		}
		return null;
	}
}
