/*
 * One perk row under a UIProfile panel: Build shows the upgrade button only while perk points
 * remain and the perk is below its maximum level, and UpgradePerk spends a point, raises the
 * level, autosaves, then refreshes this row, its siblings and the panel's point count.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPerksItem : MonoBehaviour
{
    public GameObject vline;
    public PerksObject perkInfo;
    public Text perkName;
    public Text perkDscription;
    public Image perkIcon;
    public Image[] levelOfPerk;
    public Color colorOrange;
    public Button upgradeButton;

    void Awake()
    {
        if (upgradeButton != null)
        {
            upgradeButton.onClick.AddListener(UpgradePerk);
        }
    }

    int MaxLevel()
    {
        // Limited by the number of level markers and by one less than the shorter of bonus and
        // description2, so description2[level] exists after upgrading: 5 markers, 4 bonuses and 6
        // descriptions give 3.
        return System.Math.Min(levelOfPerk.Length, System.Math.Min(perkInfo.bonus.Length, perkInfo.description2.Length) - 1);
    }

    public void Build()
    {
        Profile profile = GameController.Instance.currentProfile;
        upgradeButton.gameObject.SetActive(profile.profileData.perkPoints > 0 && profile.GetPerkLevel(perkInfo.dictionaryKeyName) < MaxLevel());
    }

    public void UpgradePerk()
    {
        Profile profile = GameController.Instance.currentProfile;
        int level = profile.GetPerkLevel(perkInfo.dictionaryKeyName);
        if (profile.profileData.perkPoints <= 0 || level >= MaxLevel())
        {
            return;
        }
        level++;
        profile.perks[perkInfo.dictionaryKeyName] = level;
        profile.profileData.perkPoints--;
        Profiles.GetInstance().SaveProfile(profile, Profiles.SaveType.AUTOSAVE);

        for (int i = 0; i < level; i++)
        {
            levelOfPerk[i].color = colorOrange;
        }
        perkDscription.text = perkInfo.description2[level].Replace("\\n", "\n");
        // Rebuilds every row under the same parent, this one included, because the spent point can
        // hide their buttons.
        foreach (UIPerksItem item in transform.parent.GetComponentsInChildren<UIPerksItem>())
        {
            item.Build();
        }
        UIProfile panel = GetComponentInParent<UIProfile>();
        if (panel != null)
        {
            int points = profile.profileData.perkPoints;
            // Gives "1 PERK point" but "2 PERK points".
            panel.perkPoints.text = points + " PERK point" + ((points == 1) ? "" : "s");
        }
    }
}
