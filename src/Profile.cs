/*
 * Serializable save profile of one player: identity and company fields, ProfileData with money,
 * time and experience, owned trucks, hired assistants, perk levels and the current mission.
 * Experience maps to levels through a step that starts at 500 and grows by 600 per level. AddExp
 * turns each level gained into a perk point and a level-up analytics event. Perk levels are stored
 * by name and turned into multipliers through the bonus arrays of GameController's perk objects,
 * with 1 as the factor when no object matches. Fatigue is stored as points out of totalFatigue and
 * read back as a fraction.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Jalnovio;

[Serializable]
public class Profile
{
	public enum UserGender
	{
		MALE,
		FEMALE
	}
    
	[SerializeField]
	private string m_profileID;

	public Profiles.SaveType type;

	[SerializeField]
	private int m_lastSaveID;

	[SerializeField]
	private string m_userName;

	[SerializeField]
	private string m_companyName;

	[SerializeField]
	private string m_userAvatar;

    [SerializeField]
    private UserGender m_gender;

	[SerializeField]
	public string saveDate;

	[SerializeField]
	private ProfileData m_profileData;

	public MissionDataObject currentMission;

	[SerializeField]
	private List<TruckData> m_trucks;

    [SerializeField]
    private List<AssistantData> m_assistants;

	[SerializeField]
	private Dictionary<string, int> m_perks;

	private ModificationsObject m_tmpMod;

	public Profile()
	{
		// Every new profile starts with these twelve perks at level 0; the perk methods below look
		// levels up under these key strings.
		Dictionary<string, int> defaultPerks = new Dictionary<string, int>();
		defaultPerks.Add("Bulk", 0);
		defaultPerks.Add("Fragile", 0);
		defaultPerks.Add("Hazardous", 0);
		defaultPerks.Add("HeavyLoad", 0);
		defaultPerks.Add("Liquid", 0);
		defaultPerks.Add("Oversize", 0);
		defaultPerks.Add("Perishable", 0);
		defaultPerks.Add("LongHaul", 0);
		defaultPerks.Add("EconomicDriving", 0);
		defaultPerks.Add("SafeDriving", 0);
		defaultPerks.Add("CBRadio", 0);
		defaultPerks.Add("Discount", 0);
		this.m_perks = defaultPerks;
	}

	public string profileID
	{
		get
		{
			// A null ID reads as empty, which SaveProfile treats as needing a generated ID.
			return (this.m_profileID != null) ? this.m_profileID : string.Empty;
		}
		set
		{
			this.m_profileID = value;
		}
	}

	public int lastSaveID
	{
		get
		{
			return this.m_lastSaveID;
		}
		set
		{
			this.m_lastSaveID = value;
		}
	}

	public string userName
	{
		get
		{
			return (this.m_userName != null) ? this.m_userName : string.Empty;
		}
		set
		{
			this.m_userName = value;
		}
	}

	public string companyName
	{
		get
		{
			return (this.m_companyName != null) ? this.m_companyName : string.Empty;
		}
		set
		{
			this.m_companyName = value;
		}
	}

	public string userAvatar
	{
		get
		{
			return (this.m_userAvatar != null) ? this.m_userAvatar : string.Empty;
		}
		set
		{
			this.m_userAvatar = value;
		}
	}

    public UserGender gender
    {
        get
        {
            return this.m_gender;
        }
        set
        {
            this.m_gender = value;
        }
    }

	public ProfileData profileData
	{
		get
		{
			// Created on first read so callers never get null; trucks and assistants below behave
			// the same way.
			if (this.m_profileData == null)
			{
				this.m_profileData = new ProfileData();
			}
			return this.m_profileData;
		}
		set
		{
			this.m_profileData = value;
		}
	}

	public List<TruckData> trucks
	{
		get
		{
			if (this.m_trucks == null)
			{
				this.m_trucks = new List<TruckData>();
			}
			return this.m_trucks;
		}
		set
		{
			this.m_trucks = value;
		}
	}

    public List<AssistantData> assistants
    {
        get
        {
            if (this.m_assistants == null)
            {
                this.m_assistants = new List<AssistantData>();
            }
            return this.m_assistants;
        }
        set
        {
            this.m_assistants = value;
        }
    }

    public int GetLastAssistantId ()
    {
        // Gives the largest assistantId, or 0 when the list is empty or every id is zero or below.
        int maxId = 0;
        foreach (AssistantData assistant in assistants)
        {
            if (maxId < assistant.assistantId)
            {
                maxId = assistant.assistantId;
            }
        }
        return maxId;
    }

	public int GetExp()
	{
		return this.profileData.playerExperience;
	}

	public void AddExp(int experience)
	{
		// Levels are compared before and after adding, so several levels gained at once each get
		// an event and a perk point: going from 0 to 1700 exp moves from level 1 to 3.
		int playerLevel = this.GetPlayerLevel();
		this.profileData.playerExperience += experience;
		int levelsGained = this.GetPlayerLevel() - playerLevel;
		for (int i = 0; i < levelsGained; i++)
		{
			// The logged value is the old level plus i, so the example above logs 1 and then 2.
			MGAnalytics.getInstance().Firebase_LogLevelUp(this.m_companyName, (playerLevel + i).ToString());
		}
		this.profileData.perkPoints += levelsGained;
	}

	/// <summary>
	/// Level thresholds are 0, 500, 1600, 3300, 5600 and so on, each step 600 larger than the last,
	/// and exactly reaching a threshold counts as the next level: 0 exp is level 1 and 500 exp is
	/// level 2.
	/// </summary>
	public int GetPlayerLevel()
	{
		int exp = this.GetExp();
		int result = 0;
		int nextLevelStart = 0;
		int step = 500;
		while (nextLevelStart <= exp)
		{
			nextLevelStart += step;
			step += 600;
			result++;
		}
		return result;
	}

	public float GetLevelFill()
	{
		int exp = this.GetExp();
		int level = 0;
		int nextLevelStart = 0;
		int step = 500;
		int levelStart = 1;
		int levelEnd = 1;
		while (nextLevelStart <= exp)
		{
			levelStart = nextLevelStart;
			nextLevelStart += step;
			step += 600;
			level++;
			levelEnd = nextLevelStart;
		}
		// Fraction of the current level's span: 1050 exp lies in 500..1600 and gives 550/1100 =
		// 0.5, while 0 exp gives 0.
		return (float)(exp - levelStart) / (levelEnd - levelStart);
	}

	public int GetNextLevelExp()
	{
		int exp = this.GetExp();
		int level = 0;
		int nextLevelStart = 0;
		int step = 500;
		int levelStart = 1;
		int levelEnd = 1;
		while (nextLevelStart <= exp)
		{
			levelStart = nextLevelStart;
			nextLevelStart += step;
			step += 600;
			level++;
			levelEnd = nextLevelStart;
		}
		// Experience still needed for the next threshold: 1050 exp gives 1600 - 1050 = 550.
		return levelEnd - exp;
	}

	public Dictionary<string, int> perks
	{
		get
		{
			// As with GameObjectData.variables, a missing map gives a new empty one that is not
			// stored, and the setter keeps a copy.
			return (this.m_perks != null) ? this.m_perks : new Dictionary<string, int>();
		}
		set
		{
            if (value == null) {
                this.m_perks = new Dictionary<string, int>();
            }
            else {
                this.m_perks = new Dictionary<string, int>(value);
            }
		}
	}

	public int GetPerkLevel(string perkName)
	{
		int result;
		// An unknown name leaves result at its default, so the perk reads as level 0.
		this.perks.TryGetValue(perkName, out result);
		return result;
	}

	public int GetPerkLevel(PerksObject perkObject)
	{
		int result;
		this.perks.TryGetValue(perkObject.name, out result);
		return result;
	}

	public float GetPerkFactor(string perkName)
	{
		int perkLevel = this.GetPerkLevel(perkName);
		PerksObject perksObject = Singleton<GameController>.Instance.perksSO.FirstOrDefault((PerksObject n) => perkName == n.name);
		if (perksObject != null)
		{
			// The stored level indexes the bonus array, so it must be below that array's length;
			// level 2 returns bonus[2].
			return perksObject.bonus[perkLevel];
		}
		return 1f;
	}

	public float GetPerkFactor(PerksObject perkObject)
	{
		// This overload reads the level under dictionaryKeyName but finds the perk object by name.
		int perkLevel = this.GetPerkLevel(perkObject.dictionaryKeyName);
		PerksObject perksObject = Singleton<GameController>.Instance.perksSO.FirstOrDefault((PerksObject n) => perkObject.name == n.name);
		if (perksObject != null)
		{
			return perksObject.bonus[perkLevel];
		}
		return 1f;
	}

	public PerksObject GetPerkSO(string perkName)
	{
		foreach (PerksObject perk in Singleton<GameController>.Instance.perksSO)
		{
			// Matches on dictionaryKeyName, the key used in perks, and returns null when nothing
			// matches.
			if (perk.dictionaryKeyName == perkName)
			{
				return perk;
			}
		}
		return null;
	}

	public float GetDiscountFactor()
	{
		// Reads from GameController's current profile, which need not be this instance.
		float perkFactor = Singleton<GameController>.Instance.currentProfile.GetPerkFactor("Discount");
		return perkFactor;
	}

	public ModificationsObject tmpMod
	{
		get
		{
			// Created on first read so callers always get an object.
			if (m_tmpMod == null)
			{
				m_tmpMod = new ModificationsObject();
			}
            return m_tmpMod;
		}
		set
		{
			this.m_tmpMod = value;
		}
	}

    public void ResetFatigue (bool fullRest = true)
    {
        if (fullRest) {
            // A full rest sets fatigue to totalFatigue, a partial one to 10% of it, truncated:
            // 1200 gives 120.
            profileData.fatigue = profileData.totalFatigue;
        } else {
            profileData.fatigue = (int) (profileData.totalFatigue * 0.1f);
        }
    }

    public float GetFatigue ()
    {
        // Float division gives the ratio, which is 1 right after a full rest.
        return ((float) profileData.fatigue / profileData.totalFatigue);
    }
}
