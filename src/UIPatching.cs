using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using LoginClient = Platform.Login.AuthV1.LoginClient;

/// <summary>
/// The screen that gets the game ready to play: it brings the asset content up to date (asking
/// before it downloads over mobile data, or when there is no connection), waits for login and
/// the privacy policy, tells listeners that patching finished and loads the destination scene.
/// </summary>
public abstract class UIPatching : MonoBehaviour
{
	[Serializable]
	public class MessagePromptData
	{
		[SerializeField]
		private MessagePromptType m_type;
		[SerializeField]
		private LocalizationText m_text = new LocalizationText();
		[SerializeField]
		private bool m_canDismiss;

		public MessagePromptType Type { get { return m_type; } }
		public LocalizationText Text { get { return m_text; } }
		public bool CanDismiss { get { return m_canDismiss; } }
	}

	public delegate void PatchingFinishedEvent();

	public static event PatchingFinishedEvent OnPatchingFinished;

	/// <summary>
	/// The scene to go back to when the player declines to patch.
	/// </summary>
	public static string CancellationSceneName { get; private set; }

	/// <summary>
	/// The scene loaded once patching is done.
	/// </summary>
	public static string DestinationSceneName { get; private set; }

	[SerializeField]
	private List<MessagePromptData> m_messagePrompts = new List<MessagePromptData>();

	private bool? m_promptConfirmed;

	protected float TotalProgressPercent { get; private set; }

	protected bool PrivacyPolicyOptedIn { get; set; }

	public static void SetDestinationScenes(string a_cancellationSceneName, string a_destinationSceneName)
	{
		CancellationSceneName = a_cancellationSceneName;
		DestinationSceneName = a_destinationSceneName;
	}

	protected virtual void Start()
	{
		bool updateRequired;
		PrivacyPolicyOptedIn = PrivacyPolicy.HasOptedIn(out updateRequired) && !updateRequired;
		StartCoroutine(PatchCR());
	}

	protected virtual void OnDestroy()
	{
	}

	private IEnumerator PatchCR()
	{
		EnableProgressUI(true);
		TotalProgressPercent = 0.0f;
		OnValuesUpdated();

		// Downloading needs a connection; over mobile data the player is asked first. Confirming
		// tries again; declining downloads anyway on mobile data, and with no connection goes back
		// to the scene patching started from.
		AssetFactoryPatcher patcher = AssetFactoryPatcher.Instance();
		bool ready = !patcher.IsPatchingNeeded(patcher.UnlockCodes);
		while (!ready && Application.internetReachability != NetworkReachability.ReachableViaLocalAreaNetwork)
		{
			MessagePromptType prompt = (Application.internetReachability == NetworkReachability.NotReachable) ? MessagePromptType.REACHABILITY_NONE : MessagePromptType.REACHABILITY_MOBILE_FULL;
			m_promptConfirmed = null;
			DisplayMessagePrompt(prompt);
			while (m_promptConfirmed == null)
			{
				yield return null;
			}
			if (m_promptConfirmed == false)
			{
				if (prompt != MessagePromptType.REACHABILITY_MOBILE_FULL)
				{
					LoadScene(CancellationSceneName);
					yield break;
				}
				ready = true;
			}
		}
		yield return StartCoroutine(patcher.Bundles.LoadBundleForScene(DestinationSceneName));

		TotalProgressPercent = 1.0f;
		OnValuesUpdated();
		EnableProgressUI(false);

		yield return StartCoroutine(WaitForLogin());

		if (!PrivacyPolicyOptedIn)
		{
			ShowPrivacyPolicy();
			while (!PrivacyPolicyOptedIn)
			{
				yield return null;
			}
		}

		if (OnPatchingFinished != null)
		{
			OnPatchingFinished();
		}
		LoadScene(DestinationSceneName);
	}

	protected virtual void EnableProgressUI(bool a_enabled)
	{
	}

	protected virtual void OnValuesUpdated()
	{
	}

	protected virtual void UpdateLoopingText(string a_text)
	{
	}

	protected abstract void DisplayMessagePrompt(MessagePromptType a_promptType);

	/// <summary>
	/// The prompt set up for the type; a bare one (empty text, not dismissable) when none is.
	/// </summary>
	protected MessagePromptData GetMessagePrompt(MessagePromptType a_promptType)
	{
		return m_messagePrompts.Find(a_prompt => a_prompt != null && a_prompt.Type == a_promptType) ?? new MessagePromptData();
	}

	protected void OnMessagePromptConfirm()
	{
		m_promptConfirmed = true;
	}

	protected void OnMessagePromptDeny()
	{
		m_promptConfirmed = false;
	}

	protected virtual IEnumerator WaitForLogin()
	{
		while (!LoginClient.Instance().IsLoggedIn())
		{
			yield return null;
		}
	}

	protected virtual void ShowPrivacyPolicy()
	{
		PrivacyPolicyPopupControl.Create(() => { PrivacyPolicyOptedIn = true; }, true);
	}

	protected virtual void LoadScene(string a_sceneName)
	{
		if (!string.IsNullOrEmpty(a_sceneName))
		{
			SceneManager.LoadScene(a_sceneName);
		}
	}
}
