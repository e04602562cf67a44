/*
 * One restore-point entry: Build shows the file name as a local date when it parses as Unix
 * seconds, and Restore writes that save back as the user save, reloads the profiles and returns to
 * the previous panel.
 */
using System;
using Jalnovio;
using UnityEngine;
using UnityEngine.UI;

public class RestorePointItem : MonoBehaviour
{
    public string profileId;
    public string fileName;
    public Text date;

    public void Build()
    {
        long seconds;
        date.text = long.TryParse(fileName, out seconds) ? DateTimeOffset.FromUnixTimeSeconds(seconds).LocalDateTime.ToString("yyyy/MM/dd HH:mm:ss") : fileName;
    }

    public void Restore()
    {
        Profile profile = Profiles.GetInstance().LoadProfile(profileId, fileName, true);
        // A mismatched profile ID stops here, before anything is saved or reloaded.
        if (profile.profileID != profileId)
        {
            return;
        }
        Profiles.GetInstance().SaveProfile(profile, Profiles.SaveType.USERSAVE);
        Profiles.GetInstance().Reinit();
        GameController.Instance.SetProfile(Profiles.GetInstance().GetProfileByID(profileId));
        PanelsManager.Instance.Back();
    }
}
