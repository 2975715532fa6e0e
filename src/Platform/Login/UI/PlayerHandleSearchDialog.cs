/*
 * Unity UI base for finding a player by handle. The search button is enabled only while the input
 * field holds text. A click asks the active social platform to load users with that handle. The
 * first returned profile, or null if none came back, goes to the subclass's ProcessSearchResults.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;
using System.Linq;

namespace Platform.Login.UI
{
	public abstract class PlayerHandleSearchDialog : MonoBehaviour
	{
		[SerializeField]
		[Tooltip("Input field containing player handle.")]
		private InputField m_playerHandleSearchEntry = null;
		[Tooltip("Button to search for the entered player handle.")]
		[SerializeField]
		private Button m_playerHandleSearchButton = null;
		[Tooltip("Message displayed when searching for a user that does not exist.")]
		[SerializeField]
		private LocalizationText m_nonexistentUser = null;

		protected LocalizationText MessageNonexistentUser
		{
			get { return m_nonexistentUser; }
		}

		protected string PlayerHandleSearch
		{
			get { return (m_playerHandleSearchEntry != null) ? m_playerHandleSearchEntry.text : null; }
		}

		protected virtual void OnEnable()
		{
			Refresh();
		}

		public virtual void Refresh()
		{
			// Skipped while inactive; OnEnable calls it again once the dialog is shown.
			if (!isActiveAndEnabled)
				return;

			RefreshSearchButton();
		}

		protected void RefreshSearchButton()
		{
			if (m_playerHandleSearchButton != null)
				m_playerHandleSearchButton.interactable = !string.IsNullOrEmpty(PlayerHandleSearch);
		}

		public void OnClickSearch()
		{
			if (!string.IsNullOrEmpty(PlayerHandleSearch))
			{
				// Requires Social.Active to implement IActiveSocial, because the as-cast yields
				// null otherwise.
				IActiveSocial activeSocial = Social.Active as IActiveSocial;
				activeSocial.LoadUsersByHandleName(new string[] { PlayerHandleSearch }, (IUserProfile[] a_users) =>
				{
					ProcessSearchResults(a_users.FirstOrDefault<IUserProfile>());
				});
			}
		}

		/// <summary>
		/// Keeps the button state in step with the text when hooked to the input field's change
		/// event.
		/// </summary>
		public void OnSearchEntryChanged()
		{
			RefreshSearchButton();
		}

		protected abstract void ProcessSearchResults(IUserProfile a_user);
	}
}
