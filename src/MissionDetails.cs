/*
 * Keeps the in-ride mission readout current: remaining time on each time change, remaining
 * distance on each navigation update, and dashes once parking completes. The profile and
 * environment settings are cached in OnEnable, so a profile switched while this is enabled is not
 * picked up until it is re-enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class MissionDetails : MonoBehaviour
{
	public Text distanceVal;
	public Text timeLabel;
	public Text time;
    
	Profile profile;

	float realUnitsRatio;
	int timeOffset;

	void OnEnable()
	{
		GameEvents.OnTimeChanged += TimeChanged;
		GameEvents.OnNavigationUpdate += NavigationUpdate;
		GameEvents.OnParkingComplete += ParkingCompleted;

		// Cache properties
		profile = GameController.Instance.currentProfile;
		realUnitsRatio = GameController.Instance.environmentConfiguration.realUnitsRatio;
		timeOffset = GameController.Instance.environmentConfiguration.timeOffset;
	}

	void OnDisable()
	{
		GameEvents.OnTimeChanged -= TimeChanged;
		GameEvents.OnNavigationUpdate -= NavigationUpdate;
		GameEvents.OnParkingComplete -= ParkingCompleted;
	}

	void TimeChanged()
	{
		if(profile.currentMission != null && profile.currentMission.trailer != null)
		{
			int timeLeft = 0;
			if (profile.currentMission.isAccepted)
			{
				timeLabel.text = "Time left";
				// With deliveryAt 600, totalMinutes 500 and timeOffset 30, 70 minutes remain and
				// show as 01:10.
				timeLeft = profile.currentMission.deliveryAt - profile.profileData.totalMinutes - timeOffset;
			}
			else
			{
				timeLabel.text = "Expires in";
				timeLeft = profile.currentMission.expiresAt - profile.profileData.totalMinutes - timeOffset;
			}
			time.text = ToTimeString(timeLeft);
		}
		else
		{
			time.text = "-";
		}
	}

	public static string ToTimeString(int minutes)
	{
		string sign = string.Empty;
		if (minutes < 0)
		{
			// -75 becomes 75 with a leading sign, giving -01:15. Hours above 99 simply use more
			// digits.
			minutes *= -1;
			sign = "-";
		}

		int mins = minutes % 60;
		int hours = (minutes - mins) / 60;

		return sign + hours.ToString("D2") + ':' + mins.ToString("D2");
	}

	void NavigationUpdate(int distance)
	{
		// A distance of 6000 with a ratio of 2 gives 3 km, or 1.86 miles, which is shown as 2.
		float dist = (distance / 1000.0f) / realUnitsRatio;

		if (GameSettings.GetInstance().GetMetrics() != 0)
		{
			// Miles
			dist /= 1.609344f;
		}

		distanceVal.text = dist.ToString("0") + ' ' + GameSettings.GetInstance().GetUnits();
	}

	void ParkingCompleted(EndMissionPoint.TriggerActionTypes type)
	{
		distanceVal.text = "-";
		time.text = "-";
	}
}
