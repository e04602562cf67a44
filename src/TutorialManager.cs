/*
 * Shows each tutorial popup once per profile: ShowTutorialPopup finds the page with the given id
 * in the scene instance's list, records it in PlayerPrefs under a key made from the current
 * profile ID and the page id, then fills and opens the popup. Later calls, or an earlier
 * SkipTutorialPage, find that key and do nothing. AreMissionsUnlocked reads the same keys for the
 * environment's unlocker pages.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TutorialManager : MonoBehaviour
{
    private static TutorialManager instance;

    public List<TutorialData> pages = new List<TutorialData>();
    public GameObject popup;
    public Text titleText;
    public Text bodyText;
    public Image image;

    void Awake()
    {
        instance = this;
    }

    void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    public static void ShowTutorialPopup(string id)
    {
        // Without a live instance the call does nothing and the page is not marked, so it can
        // still show later.
        if (instance == null || WasShown(id))
        {
            return;
        }
        TutorialData page = instance.pages.Find(p => p != null && p.id == id);
        if (page == null)
        {
            return;
        }
        // Marked before display, so the page counts as shown even if some UI fields are unset.
        MarkShown(id);
        if (instance.titleText != null) instance.titleText.text = page.title;
        if (instance.bodyText != null) instance.bodyText.text = page.text;
        if (instance.image != null) instance.image.sprite = page.image;
        if (instance.popup != null) instance.popup.SetActive(true);
    }

    public static void SkipTutorialPage(string id)
    {
        MarkShown(id);
    }

    public static bool AreMissionsUnlocked()
    {
        EnvironmentConfiguration env = GameController.Instance.environmentConfiguration;
        // No unlockers configured means missions are open; otherwise any single shown unlocker
        // page opens them.
        if (env == null || env.missionUnlockers == null || env.missionUnlockers.Length == 0)
        {
            return true;
        }
        foreach (TutorialData page in env.missionUnlockers)
        {
            if (page != null && WasShown(page.id))
            {
                return true;
            }
        }
        return false;
    }

    public void ClosePopup()
    {
        if (popup != null)
        {
            popup.SetActive(false);
        }
    }

    private static string Key(string id)
    {
        Profile profile = GameController.Instance.currentProfile;
        return "tut_" + (profile != null ? profile.profileID : "") + "_" + id;
    }

    private static bool WasShown(string id)
    {
        return PlayerPrefs.HasKey(Key(id));
    }

    private static void MarkShown(string id)
    {
        PlayerPrefs.SetInt(Key(id), 1);
    }
}
