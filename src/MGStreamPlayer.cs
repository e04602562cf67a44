/*
 * Reports this object's world position to the stream manager once per second from a coroutine, for
 * as long as the object is active.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MGStreamPlayer : MonoBehaviour
{
    void Start()
    {
        StopCoroutine("UpdatePosition");
        StartCoroutine("UpdatePosition");
    }

    private IEnumerator UpdatePosition()
    {
        while (true)
        {
            MGStreamManager.GetInstance().PlayerChangePosition(transform.position);
            yield return new WaitForSeconds(1.0f);
        }
    }
}
