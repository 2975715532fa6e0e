using UnityEngine;

public enum LaunchType
{
    FIRST_RUN,
    NEW_VERSION,
    SAME_VERSION,
}

/// <summary>
/// Tells whether the game runs on this device for the first time, by the app version it last ran
/// as (kept in PlayerPrefs). The answer is worked out once and holds for the whole run.
/// </summary>
public static class FirstRun
{
    private const string LAST_VERSION_KEY = "FirstRun.LastAppVersion";

    private static LaunchType? sm_launchType;

    public static LaunchType GetLaunchType(string a_appVersion)
    {
        if (!sm_launchType.HasValue)
        {
            if (!PlayerPrefs.HasKey(LAST_VERSION_KEY))
            {
                sm_launchType = LaunchType.FIRST_RUN;
            }
            else
            {
                sm_launchType = (PlayerPrefs.GetString(LAST_VERSION_KEY) == (a_appVersion ?? string.Empty)) ? LaunchType.SAME_VERSION : LaunchType.NEW_VERSION;
            }
            PlayerPrefs.SetString(LAST_VERSION_KEY, a_appVersion ?? string.Empty);
            PlayerPrefs.Save();
        }
        return sm_launchType.Value;
    }
}
