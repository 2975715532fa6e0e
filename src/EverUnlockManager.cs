using Platform;
using Platform.Logging;
using Platform.Utility;
using System.Collections;

/// <summary>
/// Unlock flow: record unlock codes, save progress if files must be downloaded, run the patcher,
/// then wait for the bundle before removing the patching UI.
/// </summary>
public class EverUnlockManager : UnlockManager
{
	const int PATCHING_UI_TID = 1826517981;
	const string SUBSYSTEM = "EverUnlockManager";

	UnityEngine.GameObject m_patchingUI;
	UIPatching.PatchingFinishedEvent m_onPatchingFinished;

	public static EverUnlockManager EverInstance { get { return (EverUnlockManager)Instance(); } }
	protected override string PatchingNeededTitle { get { return CoreGameData.Instance.MessagePatchingNeededTitle.Text; } }
	protected override string PatchingNeededBody { get { return CoreGameData.Instance.MessagePatchingNeededBody.Text; } }

	protected override void ShowDownloadConfirmation(string a_title, string a_message)
	{
		Logger.LogStatus(SUBSYSTEM, "ShowDownloadConfirmation - LoadingScreen = " + LoadingScreen.HasInstance);
		// With a loading screen up, patching starts at once and both the version check and the
		// confirmation prompt are skipped.
		if (LoadingScreen.HasInstance)
		{
			OnConfirmDownload();
		}
		else
		{
			// We need to check if the client is out of date in Unity since we cannot check Version until we initialize OverAll
			Runnable.Run(CheckClientOutOfDate(), "CheckClientOutOfDatePatching");
		}
	}

	protected IEnumerator CheckClientOutOfDate()
	{
		bool outOfDateError = false;

		// Either callback marks the client out of date; when that happens no prompt is shown and
		// patching does not start from here.
		yield return Runnable.Run(OBMELIO.CheckClientVersionCR(false, false, () => { outOfDateError = true; }, () => { outOfDateError = true; }), "CheckClientVersionPatching");

		if (outOfDateError)
		{
			Logger.LogStatus(SUBSYSTEM, "Client/Data is out of date. LoginManager should cover shutdown sequence");
		}
		else
		{
			Logger.LogStatus(SUBSYSTEM, "Creating Message Prompt that we are about to patch");
			GenericPopupControl.DisplayWindow(PatchingNeededTitle, PatchingNeededBody, GenericPopupControl.ButtonType.OK, OnConfirmDownload, null, true);
		}
	}

	protected override void OnConfirmDownload()
	{
		Logger.LogStatus(SUBSYSTEM, "OnConfirmDownload() - Starting Patching");
		//alert unity assets about the current state of the game so it knows where to return it after download.
		var scene = UnityEngine.SceneManagement.SceneManager.GetActiveScene();
		string sceneName = scene.IsValid() ? scene.name : "NOT FOUND";
		// The active scene is given as both destinations so the player returns to where they were
		// after the download.
		UIPatching.SetDestinationScenes(sceneName, sceneName);
		m_patchingUI = AssetFactory.Instance().InstantiateAsset(PATCHING_UI_TID);
		var canvas = UnityEngine.Object.FindObjectOfType<UnityEngine.Canvas>();
		// Without a canvas the patching UI stays instantiated but is never parented under any UI.
		if (!canvas) { return; }
		EverUIUtils.SetParent(m_patchingUI.GetComponent<UnityEngine.RectTransform>(), canvas.transform, -1, true);
	}

	//In Everdale we require an unlock code to supply files.
	public void Unlock(string[] a_unlockCodes, UIPatching.PatchingFinishedEvent a_onPatchingFinished = null)
	{
		Logger.LogStatus(SUBSYSTEM, "Unlock()");
		// Only the latest callback is kept; an earlier one passed to a previous Unlock is
		// replaced.
		m_onPatchingFinished = a_onPatchingFinished;
		// Any earlier subscription is removed first, so repeated unlocks run PatchingFinished
		// only once.
		OnPatchingFinished -= PatchingFinished;
		OnPatchingFinished += PatchingFinished;
		AssetFactoryPatcher.Instance().AddUnlockCodes(a_unlockCodes);
		// Saving happens before CheckForPatchingUpdate starts the download, because state is
		// reloaded from persistence afterward.
		if (AssetFactoryPatcher.Instance().IsPatchingNeeded(a_unlockCodes)) // If we do not need any patching we do not want to go to persistence and save.
		{
			// we are about to patch, save the game since we will be relaunching the application
			WriteToPersistence();
		}
		CheckForPatchingUpdate(a_unlockCodes);
	}

	void PatchingFinished()
	{
		Logger.LogStatus(SUBSYSTEM, "PatchingFinished()");
		Runnable.Run(WaitForBundleLoading(), "WaitForBundleLoading");
	}

	IEnumerator WaitForBundleLoading()
	{
		//Load the bundle packets we just patched if they contain any bundles
		Runnable.Run(AssetFactoryPatcher.Instance().Bundles.LoadBundle("W1.ab", true, false), "EverUnlockManager::BundleLoading");

		//wait until the bundles are loaded before destroying the patching UI, because some UI depends on those assets.
		while (!(AssetFactoryPatcher.Instance().Bundles.IsBundleLoaded("W1.ab")))
		{
			// Polls every 0.1 s with no timeout, so if the bundle never loads the patching UI
			// stays up and the callback never runs.
			yield return new UnityEngine.WaitForSeconds(0.1f);
		}

		UnityEngine.Object.Destroy(m_patchingUI);
		if (m_onPatchingFinished != null)
		{
			m_onPatchingFinished();
		}

		yield return null;
	}

	//Since we reload from persistence lets save the hero
	public void WriteToPersistence()
	{
		if (GameClient.HasInstance)
		{
			GameClient.Instance.WriteHeroPersistence();
		}
		InventoryManager.WriteToPersistence();
		if (PassiveSimulator.HasInstance)
		{
			PassiveSimulator.Instance().WriteToPersistence();
		}
		if (GlobalStats.Loaded)
		{
			GlobalStats.Container.WriteToPersistence();
		}
		if (AchievementsManger.HasInstance)
		{
			AchievementsManger.Instance().WriteToPersistence();
		}
		// Flush comes last so every writer above has queued its data before it is committed.
		Singleton<PersistenceManager>.Instance().Flush();
	}
}
