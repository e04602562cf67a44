/*
 * Exposes this object's Text string as a property: reading gives null when there is no Text, and
 * writing adds a Text first if none exists.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIText : MonoBehaviour
{
    public string text
    {
        get
        {
            Text label = GetComponent<Text>();
            return label != null ? label.text : null;
        }
        set
        {
            Text label = GetComponent<Text>();
            if (label == null)
            {
                label = gameObject.AddComponent<Text>();
            }
            label.text = value;
        }
    }
}
