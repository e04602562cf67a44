/*
 * Tracks every police car currently set active in a shared static list and lets other code report
 * a player traffic violation to the first car within 50 units. That car triggers the matching
 * notification and truck event and plays the siren.
 */
using System.Collections.Generic;
using UnityEngine;

public class MGPoliceCar : MGAiCar 
{
	public NotificationObject speedingNotification;

	public NotificationObject accidentNotification;

	public NotificationObject redLightNotification;

	public AudioClip sirenSound;

	/// <summary>
	/// Created lazily on the first SetActive call and shared by all instances.
	/// </summary>
	private static List<MGPoliceCar> mPoliceCars;

	public enum ViolationType
	{
		SPEEDING,
		ACCIDENT,
		RED_LIGHT
	}

	public override void SetActive (bool active)
	{
		base.SetActive (active);

		if (mPoliceCars == null)
			mPoliceCars = new List<MGPoliceCar> ();

		if (active)
			mPoliceCars.Add (this);
		else
			mPoliceCars.Remove (this);
	}

	public static bool ReportViolation (MGVehicleNavigator navigator, ViolationType violationType)
	{
		if (mPoliceCars != null)
		{
			for (int i = 0; i < mPoliceCars.Count; i ++)
			{
				MGPoliceCar policeCar = mPoliceCars [i];

				// Distance is measured from the static MGVehicleNavigator.vehiclePosition, and
				// only the first car in range handles the report.
				if (Vector3.Distance(MGVehicleNavigator.vehiclePosition, policeCar.transform.position) < 50f)
				{
					policeCar.OnViolation (violationType);
					return true;
				}
			}
		}

		return false;
	}

	public void OnViolation(ViolationType type)
	{
		switch (type)
		{
		case ViolationType.ACCIDENT:
			Notifications.GetInstance ().Trigger (accidentNotification);

			TruckEvents.GetInstance ().Accident ();

			break;

		case ViolationType.RED_LIGHT:
			Notifications.GetInstance ().Trigger (redLightNotification);

			TruckEvents.GetInstance ().RedLight ();

			break;

		case ViolationType.SPEEDING:
			Notifications.GetInstance ().Trigger (speedingNotification);

			TruckEvents.GetInstance ().SpeedExceeded ();

			break;
		}

		// PLAY SIREN SFX

		AudioManager.PlaySound (sirenSound);
	}

	private void OnDestroy()
	{
		// Destroying any one police car empties the shared list for all of them.
		if (mPoliceCars != null && mPoliceCars.Count > 0)
			mPoliceCars.Clear ();
	}
}
