/*
 * Decides whether unlock codes need a patch download: if so it asks for confirmation and loads the
 * patching scene, otherwise it fires the one-shot finished callback at once. OnCreateInstance also
 * hooks that callback to UIPatching's own completion event.
 */
using System.Collections.Generic;

public class UnlockManager : Singleton<UnlockManager> {
	public UIPatching.PatchingFinishedEvent OnPatchingFinished;

	protected virtual string PatchingNeededBody { get { return string.Empty; } }
	protected virtual string PatchingNeededTitle { get { return string.Empty; } }

	protected virtual void OnConfirmDownload() {
		UnityEngine.SceneManagement.Scene activeScene = UnityEngine.SceneManagement.SceneManager.GetActiveScene();
		// The active scene's name goes to UIPatching with the cancellation scene before the
		// patching scene loads.
		UIPatching.SetDestinationScenes(UIPatching.CancellationSceneName, activeScene.name);
		UnityEngine.SceneManagement.SceneManager.LoadSceneAsync("PatchingScene");
	}

	/// <summary>
	/// The base version shows no prompt and proceeds straight to the download.
	/// </summary>
	protected virtual void ShowDownloadConfirmation(string a_title, string a_message) { OnConfirmDownload(); }

	public bool CheckForPatchingUpdate(params string[] a_unlockCodes) { return CheckForPatchingUpdate((IEnumerable<string>)a_unlockCodes); }
	public bool CheckForPatchingUpdate(IEnumerable<string> a_unlockCodes) {
		if (AssetFactoryPatcher.Instance().IsPatchingNeeded(a_unlockCodes)) {
			ShowDownloadConfirmation(PatchingNeededTitle, PatchingNeededBody);
			return true;
		}

		// Returning false means subscribers have already been notified.
		NotifyPatchingFinished();
		return false;
	}

	protected void NotifyPatchingFinished() {
		if (OnPatchingFinished != null) {
			OnPatchingFinished();
			// Cleared after invoking, so each subscription fires once; later completions do
			// nothing until someone subscribes again.
			OnPatchingFinished = null;
		}
	}

	protected void OnCreateInstance() {
		UIPatching.OnPatchingFinished += NotifyPatchingFinished;
	}
}
