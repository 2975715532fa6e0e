using Logger = Platform.Logging.Logger;

/// <summary>
/// Preloading of sounds and string table sections, kept apart from the timers so that these can
/// be built without the audio and localization systems.
/// </summary>
public static partial class GameUtils
{
	private const string SUBSYSTEM = "GameUtils";

	public static void PreloadSound(SpecificSoundGroup a_sound, string a_context)
	{
		if (a_sound == null)
		{
			Logger.LogWarning(SUBSYSTEM, "PreloadSound - no sound given: " + a_context);
			return;
		}
		a_sound.Preload();
	}

	public static void PreloadStringTableSection(string a_section)
	{
		if (!Singleton<StringTable>.Instance().PreloadSection(a_section))
		{
			Logger.LogWarning(SUBSYSTEM, "PreloadStringTableSection - no strings in section " + a_section);
		}
	}
}
