/*
 * Fills one notification's title, message and icon from its data, skipping unset labels, then
 * destroys itself after the data's duration, capped at 5.5 seconds.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class SingleNotification : MonoBehaviour
{
    public NotificationObject data;
    public UINotifications notificationsPanel;
    public Text title;
    public Text message;
    public Image icon;

    public void Build()
    {
        if (title != null) title.text = data.title;
        if (message != null) message.text = data.message;
        if (icon != null) icon.sprite = data.icon;
        StartCoroutine(Hide(Mathf.Min(data.duration, 5.5f)));
    }

    IEnumerator Hide(float delay)
    {
        // Realtime wait, so the notification still goes away while timeScale is zero.
        yield return new WaitForSecondsRealtime(delay);
        Destroy(gameObject);
    }
}
