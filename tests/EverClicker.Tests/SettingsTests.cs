using DarkTonic.MasterAudio;
using UnityEngine;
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
			GameObject mixer = new GameObject("MasterAudio", typeof(MasterAudio));
			try
			{
				AudioManager.Instance.MuteSound = true;
				Assert.True(AudioManager.Instance.MuteSound);

				// The next start: a new mixer, with the saved settings only.
				PlayerPrefs.Save();
				Object.DestroyImmediate(mixer);
				mixer = new GameObject("MasterAudio", typeof(MasterAudio));
				Assert.True(AudioManager.Instance.MuteSound);
			}
			finally
			{
				PersistentAudioSettings.MixerMuted = null;
				PlayerPrefs.Save();
				Object.DestroyImmediate(mixer);
				Object.DestroyImmediate(AudioManager.Instance.gameObject);
			}
		}
	}
}
