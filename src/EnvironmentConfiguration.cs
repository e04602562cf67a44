/*
 * Serializable game-wide settings: store and web links, start coins and stars, time constants,
 * first truck and mission data, and the tutorial pages that unlock missions. The directory helpers
 * all resolve to Application.persistentDataPath, with profiles in a "profiles/" subfolder.
 * CheckEnvironment throws when that path is empty and otherwise creates any missing folder.
 * CheckTestProfile replaces GameController's current profile with a test profile holding 500000
 * coins, but only when testProfile is set and the build is a debug build.
 */
using System;
using System.IO;
using UnityEngine;
using Jalnovio;

[Serializable]
public class EnvironmentConfiguration
{
	[SerializeField]
	private bool testProfile;

	public string dataDirectoryName = "Truck Simulator Pro 2017";

	public string rateUrlIOS = "https://itunes.apple.com/us/app/apple-store/idYOUR_APP_ID?mt=8";

	public string rateUrlAndroid = "https://play.google.com/store/apps/details?id=YOUR_APP_ID";

	public string rateUrlAmazon = "http://www.amazon.com/gp/mas/dl/android?p=YOUR_APP_ID";

    public int androidRateAppId;

    public int iOSRateAppId;

	public string devPage = "http://studio.example";

	public string homepage = "http://tspro.studio.example";

	public string fanpageUrl = "https://www.facebook.com/pages/Truck-Simulator-PRO/YOUR_PAGE_ID";

	public string supportEmail = "\u0003support@studio.example";

	public string privacyPolicy = "http://studio.example/privacypolicy.pdf";

	public int startCoinsValue = 10000;

	public int startStarsValue = 5;

	public int timeOffset = 480;

	public int fatigueTime = 1200;

	public float realUnitsRatio = 0.012478067f;

    public Store store;

    public TruckObject firstTruck;

    public Vector3 firstPosition;

    public Quaternion firstRotation;

    public MissionDataObject firstMission;

    public MissionDataObject tutorialMission;

    public int bundleVersionCode;

    [Tooltip("Tutorial pages after which new routes(other than a tutorial mission) will unlock. Missions will be unlocked if any of this tutorials has been displayed")]
    public TutorialData[] missionUnlockers;

	public string GetDocumentsDirectoryPath()
	{
		return Application.persistentDataPath;
	}

	public string GetDataDirectoryPath()
	{
		// The data directory is the same as the documents directory; dataDirectoryName plays no
		// part in the path.
		return this.GetDocumentsDirectoryPath();
	}

	public string GetProfilesDirectory()
	{
		// The result ends with a slash, for example <persistentDataPath>/profiles/.
		return this.GetDataDirectoryPath() + "/profiles/";
	}

	public void CheckEnvironment()
	{
		// An empty path aborts with an exception before any folder is created.
		if (this.GetDocumentsDirectoryPath() == string.Empty)
		{
			throw new Exception("Documents directory not forund");
		}
		if (!Directory.Exists(this.GetDataDirectoryPath()))
		{
			Directory.CreateDirectory(this.GetDataDirectoryPath());
		}
		if (!Directory.Exists(this.GetProfilesDirectory()))
		{
			Directory.CreateDirectory(this.GetProfilesDirectory());
		}
	}

	public bool IsTestProfile()
	{
		// Both conditions must hold, so the serialized flag has no effect in non-debug builds.
		return this.testProfile && Debug.isDebugBuild;
	}

	public void CheckTestProfile()
	{
		if (this.IsTestProfile())
		{
			// Apart from coins the test profile keeps ProfileData defaults, and it gets no profile
			// ID and is not saved here.
			Profile profile = new Profile();
			profile.userName = "Test profile name";
			profile.profileData = new ProfileData();
			profile.profileData.coins = 500000;
			Singleton<GameController>.Instance.currentProfile = profile;
		}
	}
}
