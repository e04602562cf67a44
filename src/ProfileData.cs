/*
 * Serializable per-profile state: save time, elapsed game minutes, experience, coin and star
 * balances, fatigue, the selected truck index and unspent perk points. The field defaults are the
 * values a new profile starts with. Each property passes its value straight through, except
 * saveDate, which reads null as empty.
 */
using System;
using UnityEngine;

[Serializable]
public class ProfileData
{
	[SerializeField]
	private string m_saveDate;

	[SerializeField]
	private int m_totalMinutes;

	[SerializeField]
	private int m_playerExperience;

	[SerializeField]
	public int coins = 100000;

	[SerializeField]
	public int stars = 5;

	/// <summary>
	/// Starts equal to totalFatigue, the value Profile.ResetFatigue restores on a full rest.
	/// </summary>
	[SerializeField]
	public int fatigue = 1200;

	public int totalFatigue = 1200;

	[SerializeField]
	private int m_currentTruck = -1;

	[SerializeField]
	private int m_perkPoints = 1;

	public string saveDate
	{
		get
		{
			return (this.m_saveDate != null) ? this.m_saveDate : string.Empty;
		}
		set
		{
			this.m_saveDate = value;
		}
	}

	public int totalMinutes
	{
		get
		{
			return this.m_totalMinutes;
		}
		set
		{
			this.m_totalMinutes = value;
		}
	}

	public int currentTruck
	{
		get
		{
			return this.m_currentTruck;
		}
		set
		{
			this.m_currentTruck = value;
		}
	}

	public int perkPoints
	{
		get
		{
			return this.m_perkPoints;
		}
		set
		{
			this.m_perkPoints = value;
		}
	}

	public int playerExperience
	{
		get
		{
			return this.m_playerExperience;
		}
		set
		{
			this.m_playerExperience = value;
		}
	}
}
