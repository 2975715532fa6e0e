/*
 * Decides once per run whether the device is treated as low memory, and keeps the decision in
 * PlayerPrefs. On later launches the stored value, set by the first run or by any later
 * SetLowMemSetting call, overrides the hardware check. LowMemory also reads true while
 * CSRForceLowMemory is set.
 */
using UnityEngine;
using Platform.Logging;

/// <summary>
/// Utility that allows checking of low memory environments and other system profile issues
/// </summary>
public static class SystemProfile
{
    private const string LOW_MEM_PLAYER_PREF_KEY = "LowMemKey";
    private const string kLogSubsystem = "SYSPROF";
    private const int kLowSystemMem = 1024;
    private const int kLowGraphicsMem = 512;
    private const int kDefaultLowMemory = 0;
    private const int kLowMemory = 1;

    private static bool m_lowMemory;
    public static bool LowMemory 
    {
        get
        {
            return CSRForceLowMemory || m_lowMemory; 
        }
    }

    public static bool CSRForceLowMemory {get;set;}

    // constructor
    static SystemProfile()
    {
        // Unity reports both sizes in megabytes; 2048 system with 256 graphics counts as low
        // because either test is enough.
        m_lowMemory = SystemInfo.systemMemorySize < kLowSystemMem || SystemInfo.graphicsMemorySize < kLowGraphicsMem;
        if(LowMemSettingSet() == false)
        {
            Platform.Logging.Logger.LogStatus(kLogSubsystem, "LowMemSetting(" + SystemInfo.systemMemorySize + ", " + SystemInfo.graphicsMemorySize + "): " + m_lowMemory);
            SetLowMemSetting(m_lowMemory); // save player pref
        }
        // Read back from PlayerPrefs even on the first run, so the stored value wins over the
        // hardware check just computed.
        m_lowMemory = GetLowMemSettings(); // read setting from player prefs
    }

    public static void SetLowMemSetting(bool a_val)
    {
        m_lowMemory = a_val;
        PlayerPrefs.SetInt(LOW_MEM_PLAYER_PREF_KEY, (a_val ? kLowMemory : kDefaultLowMemory));
        PlayerPrefs.Save();
    }

    private static bool LowMemSettingSet()
    {
        return PlayerPrefs.HasKey(LOW_MEM_PLAYER_PREF_KEY);
    }

    public static bool GetLowMemSettings()
    {
        int iLowMem = PlayerPrefs.GetInt(LOW_MEM_PLAYER_PREF_KEY, kDefaultLowMemory);
        // Only a stored 1 means low memory; a missing key reads as 0.
        return (iLowMem == kLowMemory) ? true : false;
    }

    public static bool IsIOSVersionBefore10()
    {
        bool result = false;
        
        return result;
    }
}
