/*
 * Drives the settings popup the way a player would, by sending pointer clicks to its named
 * controls, and checks what the audio and low-memory settings read afterwards. Each test makes its
 * own MasterAudio object and, where needed, a canvas. In finally, each test sets the saved audio
 * setting it changed back to null, saves PlayerPrefs where it touched them, and destroys the
 * objects and singletons that test created, so the next test starts from an empty scene. Whether a
 * singleton already existed is read first, so only one the test made itself is torn down.
 */
using DarkTonic.MasterAudio;
using Platform.Utility;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace EverClicker.Tests
{
	/// <summary>
	/// The settings popup's sound switch: SettingsPopupControl.ToggleSound sets AudioManager.MuteSound, and
	/// UpdateButtonStatus then shows the switch from what MuteSound reads.
	/// </summary>
	public class SettingsTests
	{
		[Fact]
		public void SoundTurnedOffStaysOffAcrossARestart()
		{
			// A MasterAudio object serves as the mixer the sound switch mutes; the setting is kept
			// as PersistentAudioSettings.MixerMuted, which finally clears.
			GameObject mixer = new GameObject("MasterAudio", typeof(MasterAudio));
			try
			{
				AudioManager.Instance.MuteSound = true;
				Assert.True(AudioManager.Instance.MuteSound);

				// The next start: a new mixer, with the saved settings only.
				PlayerPrefs.Save();
				Object.DestroyImmediate(mixer);
				// A second mixer reads MuteSound afresh, so only the saved setting can make it
				// true.
				mixer = new GameObject("MasterAudio", typeof(MasterAudio));
				Assert.True(AudioManager.Instance.MuteSound);
			}
			finally
			{
				// Null clears the saved setting, and the save writes that out so the muted state
				// does not carry into later tests.
				PersistentAudioSettings.MixerMuted = null;
				PlayerPrefs.Save();
				Object.DestroyImmediate(mixer);
				Object.DestroyImmediate(AudioManager.Instance.gameObject);
			}
		}

		/// <summary>
		/// Switching music off in the settings popup stops the background beds (the StopBeds event).
		/// </summary>
		[Fact]
		public void MusicSwitchedOffInTheSettingsStopsTheBeds()
		{
			GameObject mixer = new GameObject("MasterAudio", typeof(MasterAudio));
			try
			{
				using (GameRig rig = new GameRig())
				{
					// The popup goes under the rig's canvas and gets one frame before its controls
					// are pressed.
					SettingsPopupControl.Create(rig.Canvas.transform);
					GameRig.RunFrames(1);
					Press(GameObject.Find("MusicToggle").transform);
					SettingsPopupControl.Destroy(true);

					Assert.True(AudioManager.Instance.MuteMusic);
					Assert.True(MasterAudio.CustomEventExists("StopBeds"));
				}
			}
			finally
			{
				PersistentAudioSettings.MusicMuted = null;
				PlayerPrefs.Save();
				Object.DestroyImmediate(mixer);
				Object.DestroyImmediate(AudioManager.Instance.gameObject);
			}
		}

		/// <summary>
		/// The title menu as Launcher shows it (the shipped prefab on the canvas); its SettingsButton
		/// opens the shipped settings popup, whose own controls then act.
		/// </summary>
		[Fact]
		public void SettingsOpenedFromTheTitleMenuWorkThroughTheirOwnControls()
		{
			// Whether an AssetFactory existed before the test decides whether finally destroys it,
			// so a factory set up elsewhere survives.
			bool ownsAssetFactory = !Singleton<AssetFactory>.HasInstance;
			// The low-memory setting is kept so finally can restore it after the toggle flips it.
			bool lowMem = SystemProfile.GetLowMemSettings();
			GameObject canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas));
			GameObject mixer = new GameObject("MasterAudio", typeof(MasterAudio));
			TitleMenu menu = AssetFactory.Instance().InstantiateComponent<TitleMenu>(216384425);
			try
			{
				menu.Initialize(null);
				Press(menu.transform.Find("SettingsButton"));
				GameRig.RunFrames(1);
				Transform popup = canvas.GetComponentInChildren<SettingsPopupControl>().transform;
				Assert.False(popup.Find("LeaderBoardsButton").GetComponent<Button>().interactable);

				Press(popup.Find("SoundToggle"));
				Assert.True(AudioManager.Instance.MuteSound);

				// The low-memory toggle flips the setting and opens a notice popup, which has to
				// be dismissed through its Button1 before the settings popup exits.
				Press(popup.Find("LowMemToggle"));
				Assert.Equal(!lowMem, SystemProfile.GetLowMemSettings());
				GenericPopupControl notice = canvas.GetComponentInChildren<GenericPopupControl>();
				Assert.Equal("The low memory setting has been changed.", notice.transform.Find("Body").GetComponent<Text>().text);
				Press(notice.transform.Find("Button1"));

				Press(popup.Find("ExitButton"));
				GameRig.RunFrames(1);
				// After Exit and one frame, neither the notice nor the settings popup is left on
				// the canvas.
				Assert.Null(canvas.GetComponentInChildren<GenericPopupControl>());
				Assert.Null(canvas.GetComponentInChildren<SettingsPopupControl>());

				// Opened again, the popup shows the sound off.
				Press(menu.transform.Find("SettingsButton"));
				// The reopened popup reads MuteSound, still true, and so shows the sound switch
				// off.
				Assert.False(canvas.GetComponentInChildren<SettingsPopupControl>().transform.Find("SoundToggle").GetComponent<Toggle>().isOn);
				SettingsPopupControl.Destroy();
			}
			finally
			{
				PersistentAudioSettings.MixerMuted = null;
				SystemProfile.SetLowMemSetting(lowMem);
				Object.DestroyImmediate(menu.gameObject);
				Object.DestroyImmediate(canvas);
				Object.DestroyImmediate(mixer);
				Object.DestroyImmediate(AudioManager.Instance.gameObject);
				Object.DestroyImmediate(GameClient.Instance.gameObject);
				if (ownsAssetFactory)
				{
					AssetFactory factory = AssetFactory.Instance();
					Singleton<AssetFactory>.DestroyInstance(factory);
					Object.DestroyImmediate(factory.gameObject);
				}
				GameRig.RunFrames(1);
			}
		}

		/// <summary>
		/// A prefab added to the UI manager opens on the canvas under its name.
		/// </summary>
		[Fact]
		public void APrefabAddedToTheUIManagerOpensUnderItsName()
		{
			bool ownsAssetFactory = !Singleton<AssetFactory>.HasInstance;
			bool ownsAssetCacher = !Singleton<AssetCacher>.HasInstance;
			using (GameRig rig = new GameRig())
			{
				try
				{
					// The prefab is loaded by path and registered; CreateScreen then finds it by
					// its name, CreditEntry, and puts the instance directly under the rig's
					// canvas.
					rig.Game.uiManager.AddPrefab(AssetFactory.Instance().LoadAsset<GameObject>(new AssetPath("UI/CreditEntry.prefab")));
					CreditDisplayPanel entry = rig.Game.uiManager.CreateScreen<CreditDisplayPanel>("CreditEntry");
					Assert.NotNull(entry);
					Assert.Same(rig.Canvas.transform, entry.transform.parent);
				}
				finally
				{
					if (ownsAssetCacher)
					{
						AssetCacher cacher = AssetCacher.Instance;
						Singleton<AssetCacher>.DestroyInstance(cacher);
						Object.DestroyImmediate(cacher.gameObject);
					}
					if (ownsAssetFactory)
					{
						AssetFactory factory = AssetFactory.Instance();
						Singleton<AssetFactory>.DestroyInstance(factory);
						Object.DestroyImmediate(factory.gameObject);
					}
				}
			}
		}

		private static void Press(Transform a_control)
		{
			// Sends a pointer click straight to the control's click handler; Execute returns false
			// when no handler takes the event, so a control that ignores clicks fails the test.
			Assert.True(ExecuteEvents.Execute(a_control.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler));
		}
	}
}
