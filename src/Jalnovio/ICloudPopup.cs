/*
 * Popup panel for saving the current profile to the cloud and loading it back. Opening or resuming
 * shows it, and closing or pausing only deactivates it. Each show decides again whether the save
 * button is visible. Load refreshes the cloud profiles, then switches the game to the one whose ID
 * matches the current slot.
 */
using Jalnovio;
using UnityEngine;
using UnityEngine.UI;

namespace Jalnovio
{
	public class ICloudPopup : Panel
	{
		public Button saveButton;

		public override void Open(System.Collections.Generic.Dictionary<string, object> panelParams = null)
        {
            base.Open(panelParams);

            ShowPanel();
        }

        public override void Close()
        {
            HidePanel();
        }

        public override void Pause()
        {
            HidePanel();
        }

        public override void Resume()
        {
            ShowPanel();
        }

        private void ShowPanel()
        {
            gameObject.SetActive(true);

            if(GameController.Instance.currentProfile.profileID == string.Empty)
            {
                //User is not logged in with facebook
                saveButton.gameObject.SetActive(false);
            }
            else
            {
                saveButton.gameObject.SetActive(true);
            }
        }

        private void HidePanel()
        {
            gameObject.SetActive(false);
        }

        public void Save()
        {
            Profiles.GetInstance().SaveProfileToCloud(GameController.Instance.currentProfile);
        }

        public void Load()
        {
            Profiles.GetInstance().LoadProfileCloud();
            // If no profile matches the current slot's ID, the current profile is left unchanged.
            Profile profile = Profiles.GetInstance().GetProfileByID(GameController.Instance.currentSlot.slotId);
            if (profile != null)
            {
                GameController.Instance.SetProfile(profile);
            }
        }
	}
}
