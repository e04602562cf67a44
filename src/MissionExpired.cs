/*
 * Shown when a mission expires. It turns off navigation and both map markers, draws itself above
 * its siblings, and hides itself after eight seconds of real time, dropping back to the first
 * sibling.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MissionExpired : MonoBehaviour 
{
    void OnEnable()
    {
        MGNavigation.Disable();
        MapSourcePoint.Instance.gameObject.SetActive(false);
        MapDestinationPoint.Instance.gameObject.SetActive(false);

        StartCoroutine("Hide");

        GetComponent<RectTransform>().SetAsLastSibling();
    }

    void OnDisable()
    {
        GetComponent<RectTransform>().SetAsFirstSibling();
    }

    IEnumerator Hide()
    {
        yield return new WaitForSecondsRealtime(8f);
        gameObject.SetActive(false);
    }
}
