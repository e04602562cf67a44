/*
 * Singleton that keeps every known profile in a map keyed by profile ID and handles their files.
 * Init reads the space-separated ID list from the PlayerPrefs key profilesIDs and loads each
 * profile through MGFile. SaveProfile assigns a generated ID when needed, writes the profile,
 * copies it into a timestamped file under the profile's previous folder and rewrites the ID list.
 * Save start, end and error are announced through static events. Cloud save and load switch
 * MGPlayerPrefs.useCloud on around their calls, and a profile loaded from the cloud is stored as a
 * new local profile.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Jalnovio;

public class Profiles
{
	public delegate void GameSaveStartAction();

	public delegate void GameSaveEndAction();

	public delegate void GameSaveErrorAction(string message);

	public enum SaveType
	{
		AUTOSAVE,
		USERSAVE,
		CLOUD
	}

	private static Profiles instance;

	private Dictionary<string, Profile> profiles = new Dictionary<string, Profile>();

	private char delimiter = ' ';

	private static System.Random random = new System.Random();

	public static event Profiles.GameSaveStartAction OnGameSaveStart;

	public static event Profiles.GameSaveEndAction OnGameSaveEnd;

	public static event Profiles.GameSaveErrorAction OnGameSaveError;

	public static Profiles GetInstance()
	{
		if (instance == null)
		{
			instance = new Profiles();
		}
		return instance;
	}

	public void Init()
	{
		if (PlayerPrefs.HasKey("profilesIDs") && PlayerPrefs.GetString("profilesIDs").Length > 0)
		{
			string[] profilesIDs = PlayerPrefs.GetString("profilesIDs").Split(new char[]
			{
				this.delimiter
			});
			for (int i = 0; i < profilesIDs.Length; i++)
			{
				// A profile that fails to load comes back as a new Profile with an empty ID, so a
				// second failure in the same list makes Dictionary.Add throw on the duplicate key.
				Profile profile = this.LoadProfile(profilesIDs[i], "profile", false);
				this.profiles.Add(profile.profileID, profile);
			}
		}
	}

	public void Reinit()
	{
		this.profiles.Clear();
		this.Init();
	}

	public Profile LoadProfile(string profileId, string fileName = "profile", bool isRestore = false)
	{
		Profile result = new Profile();
		string path = profileId + "/" + fileName;
		if (isRestore)
		{
			// A restore reads from the previous folder, where fileName can be one of the timestamp
			// names GetPreviousList returns.
			path = profileId + "/previous/" + fileName;
		}
		try
		{
			// Any exception is swallowed and the default Profile created above is returned.
			result = MGFile.EasyLoad<Profile>(path + "?tag=profile", false);
		}
		catch (Exception)
		{
		}
		return result;
	}

	public bool SaveProfile(Profile profile, Profiles.SaveType type)
	{
		// Start is raised before the try, then OnGameSaveEnd on success or OnGameSaveError with
		// the message when a save step throws.
		if (Profiles.OnGameSaveStart != null)
		{
			Profiles.OnGameSaveStart();
		}
		try
		{
			if (profile.profileID == null || profile.profileID == string.Empty)
			{
				// 20 characters drawn from A-Z and 0-9.
				profile.profileID = Profiles.GenerateProfileID(20);
			}
			// The counter rises on every save attempt, before the file is written.
			profile.lastSaveID++;
			if (!this.profiles.ContainsKey(profile.profileID))
			{
				this.profiles.Add(profile.profileID, profile);
			}
			if (profile.currentMission == null)
			{
				// currentMission is never written as null.
				profile.currentMission = new MissionDataObject();
			}
			profile.type = type;
			profile.saveDate = System.DateTime.Now.ToString("yyyy/MM/dd HH:mm");
			// The profile gets a display date, while ProfileData gets the seconds count from
			// TimeUtils.
			profile.profileData.saveDate = TimeUtils.GetTotalSeconds().ToString();
			MGFile.EasySave<Profile>(profile, profile.profileID + "/profile?tag=profile", false);
			// Whole Unix seconds name the backup copy, so two saves within the same second share
			// one name in previous/.
			int timestamp = (int)this.ConvertToTimestamp(System.DateTime.Now);
			MGFile.EasyCopy(profile.profileID + "/profile", string.Concat(new string[]
			{
				profile.profileID,
				"/previous/",
				timestamp.ToString()
			}));
			// The ID list is rewritten so Init can find this profile on the next launch.
			PlayerPrefs.SetString("profilesIDs", this.GetProfilesIDsMerged());
			if (Profiles.OnGameSaveEnd != null)
			{
				Profiles.OnGameSaveEnd();
			}
			Singleton<GameEvents>.Instance.GameSaved();
		}
		catch (Exception ex)
		{
			Debug.Log(ex.Message + " " + ex.StackTrace);
			if (Profiles.OnGameSaveError != null)
			{
				Profiles.OnGameSaveError(ex.Message);
			}
			// Reports failure to the caller after logging and raising the error event.
			return false;
		}
		return true;
	}

	public void SaveProfileToCloud(Profile _profile)
	{
		// useCloud is switched on only around the cloud calls and turned off again afterwards.
		MGPlayerPrefs.useCloud = true;
		MGFile.EasySaveCloud<Profile>(_profile, _profile.profileID);
		MGPlayerPrefs.SetString("profileCloudID", _profile.profileID);
		MGPlayerPrefs.useCloud = false;
	}

	public void LoadProfileCloud()
	{
		MGPlayerPrefs.useCloud = true;
		// The key is read while useCloud is on.
		if (MGPlayerPrefs.GetString("profileCloudID") != null)
		{
			MGPlayerPrefs.useCloud = true;
			Profile profile = MGFile.EasyLoadCloud<Profile>(MGPlayerPrefs.GetString("profileCloudID"));
			// The cloud copy gets a fresh ID, so it is saved as a separate local profile and then
			// becomes the current slot.
			profile.profileID = Profiles.GenerateProfileID(20);
			MGPlayerPrefs.useCloud = false;
			this.SaveProfile(profile, Profiles.SaveType.CLOUD);
			Singleton<GameController>.Instance.currentSlot.slotId = profile.profileID;
			// Reloads the map from the ID list that SaveProfile has just written.
			this.Reinit();
		}
		MGPlayerPrefs.useCloud = false;
	}

	public List<string> GetPreviousList(string profileId)
	{
		List<string> list = new List<string>();
		// Built straight from persistentDataPath; the folder is created if missing, so an unknown
		// ID gives an empty list.
		string previousPath = Application.persistentDataPath + "/" + profileId + "/previous/";
		if (!Directory.Exists(previousPath))
		{
			Directory.CreateDirectory(previousPath);
		}
		DirectoryInfo directoryInfo = new DirectoryInfo(previousPath);
		FileInfo[] files = directoryInfo.GetFiles("*.*");
		for (int i = 0; i < files.Length; i++)
		{
			FileInfo fileInfo = files[i];
			list.Add(fileInfo.Name);
		}
		// Names are sorted as strings, so timestamps with the same number of digits come out
		// oldest first.
		list.Sort();
		return list;
	}

	private double ConvertToTimestamp(DateTime value)
	{
		// The epoch is moved to local time so that subtracting it from a local DateTime.Now gives
		// Unix seconds.
		TimeSpan span = value - new DateTime(1970, 1, 1, 0, 0, 0, 0).ToLocalTime();
		return span.TotalSeconds;
	}

	public Profile GetProfileByID(string profileID)
	{
		if (this.profiles.ContainsKey(profileID))
		{
			// Returns null for an unknown ID.
			return this.profiles[profileID];
		}
		return null;
	}

	public List<Profile> GetProfilesList()
	{
		return (from item in this.profiles
		select item.Value).ToList<Profile>();
	}

	public List<string> GetProfilesID()
	{
		return (from item in this.profiles
		select item.Key).ToList<string>();
	}

	public string GetProfilesIDsMerged()
	{
		// Joined with a space, the same delimiter Init splits on.
		return string.Join(" ", this.GetProfilesID());
	}

	public void DeleteProfile(Profile profile)
	{
		// Removes the stored data under the profile's ID, drops it from the map and rewrites the
		// ID list.
		MGFile.EasyDelete(profile.profileID);
		this.profiles.Remove(profile.profileID);
		PlayerPrefs.SetString("profilesIDs", this.GetProfilesIDsMerged());
	}

	public static string GenerateProfileID(int length)
	{
		// Each position draws independently from the 36 characters through the shared static
		// Random.
		char[] chars = (from s in Enumerable.Repeat("ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789", length)
		select s[Profiles.random.Next(s.Length)]).ToArray<char>();
		return new string(chars);
	}
}
