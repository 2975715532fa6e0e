using UnityEngine;
using System;
using System.IO;
using Platform.Logging;
using Logger = Platform.Logging.Logger;

/// <summary>
/// Android queries go through one Java class created when the type loads, so every call here needs
/// that class to exist in the build.
/// </summary>
public static class OS
{
    public delegate void LowMemoryCallback();
    public delegate void TrimMemoryCallback(int a_trimlevel);
    public delegate void WillTerminateCallback();

    private static AndroidJavaClass m_androidOS = new AndroidJavaClass("com.SelnoDex.player.OS");
    
    /// <summary>
    /// Get the machine's name.
    /// </summary>
    public static string GetDeviceName()
    {
        string name = null;
        name = m_androidOS.CallStatic<string>("GetOSDeviceName");
        
        // If the Java side returns null or empty, the .NET machine name is used instead.
        if (string.IsNullOrEmpty(name))
        {
            ////Add machine name for remote implementation.
            name = System.Environment.MachineName;
        }

        return name;
    }

    /// <summary>
    /// Get the machine's signature.
    /// </summary>
    public static string GetDeviceSignature()
    {
        return string.Format("{0}|{1}", SystemInfo.operatingSystem, SystemInfo.deviceModel);
    }

    /// <summary>
    /// Get the OS version.
    /// </summary>
    public static string GetVersion()
    {
        string version = null;
        version = m_androidOS.CallStatic<string>("GetOSVersion");
        
        if (string.IsNullOrEmpty(version))
        {
            System.OperatingSystem os = System.Environment.OSVersion;
            version = os.Version.ToString();
        }

        return version;
    }

    /// <summary>
    /// Get the platform name for the OS build.
    /// </summary>
    public static string GetOperatingSystem()
    {
        // Kindle devices report "Amazon" in place of "Android". Unlisted platforms give their enum
        // name with "Player" removed, so OSXPlayer becomes "OSX".
        string os = "Unknown";

        switch( Application.platform )
        {
            case RuntimePlatform.WindowsEditor:
            {
                os = "Windows";
                break;
            }
            case RuntimePlatform.IPhonePlayer:
            {
                os = "iOS";
                break;
            }
            case RuntimePlatform.Android:
            {
                os = "Android";

                if( m_androidOS.CallStatic<bool>("IsKindle") == true )
                {
                    os = "Amazon";
                }

                break;
            }
            case RuntimePlatform.OSXEditor:
            {
                os = "OSX";
                break;
            }
            default:
            {
                os = Application.platform.ToString();
                os = os.Replace( "Player", string.Empty );
                
                break;
            }
        }
        
        return os;
    }

    public static bool? IsSideloaded()
    {
        // Always has a value on this platform; the nullable type lets other builds return null.
        bool? isSideloaded = new bool?( m_androidOS.CallStatic<bool>("IsSideloaded") );
        return isSideloaded;
    }

    public static string GetCountryCodeFromSettings()
    {
        string countryCode = m_androidOS.CallStatic<string>("GetCountryCode");
        return countryCode;
    }

    public static string GetStoreName()
    {
        // Any platform not listed gives "Unknown". Android defaults to Google unless the install
        // came from Amazon.
        string storeName = "Unknown";
        switch (Application.platform)
        {
            case RuntimePlatform.OSXPlayer:
            case RuntimePlatform.IPhonePlayer:
                storeName = "Apple";
                break;
            case RuntimePlatform.WindowsPlayer:
            case RuntimePlatform.WSAPlayerX86:
            case RuntimePlatform.WSAPlayerX64:
            case RuntimePlatform.WSAPlayerARM:
            case RuntimePlatform.WP8Player:
                storeName = "Windows";
                break;
            case RuntimePlatform.Android:
                storeName = "Google";
                if( m_androidOS.CallStatic<bool>("InstalledFromAmazon") == true )
                {
                    storeName = "Amazon";
                }
                break;
        }
        return storeName;
    }

    /// <summary>
    /// Get the file size of a given file.
    /// </summary>
    public static long GetFileSize( string a_path )
    {
        long fileSize = 0;
        // Only the file name is sent, so any directory in a_path is dropped and the lookup is
        // resolved by the Java side.
        string fileName = Path.GetFileName( a_path );
        
        fileSize = m_androidOS.CallStatic<long>("GetOSFileSize", fileName);
        
        return fileSize;
    }

    /// <summary>
    /// Get the phone's virtual memory used by this app.
    /// </summary>
    public static long GetVirtualSize()
    {
        long memory = 0;
        
        memory = m_androidOS.CallStatic<long>("GetVirtualSize");
        
        return memory;
    }

    public static long EstimateFreeStorageBytes()
    {
        long freeStorage = 0;
        
        // Measured on the same internal directory that GetStableFilesDirectory returns.
        freeStorage = m_androidOS.CallStatic<long>( "GetFreeStorageBytes", GetStableFilesDirectory() );

        return freeStorage;
    }

    public static long GetSystemMemorySize()
    {
        return SystemInfo.systemMemorySize;
    }

    public static long GetResidentSize()
    {
        long memory = 0;
        
        memory = m_androidOS.CallStatic<long>("GetResidentSize");
        
        return memory;
    }
    
    /// <summary>
    /// Sets a callback to be invoked when low memory alert fires.
    /// Some Android platforms do not issue these events, please be aware of that.
    /// WP does not support these events.
    /// </summary>
    public static void SetLowMemoryCallback(LowMemoryCallback a_callback)
    {
        AndroidMemoryEventListener.Instance().RegisterLowMemoryCallback( a_callback );
    }

    public static void SetTrimMemoryCallback( TrimMemoryCallback a_callback )
    {
        AndroidMemoryEventListener.Instance().RegisterTrimMemoryCallback( a_callback );
    }
    
    /// <summary>
    /// Sets a callback to be invoked when the OS is about to forcefully terminate the game.
    /// WP does not support this, use this as an opportunity to requeset a delay shutdown.
    /// Android does not support this, so do not rely on it for any critical systems.
    /// </summary>
    public static void SetWillTerminateCallback(WillTerminateCallback a_callback)
    {
        // ignored.
    }
    
    /// <summary>
    /// Gets the id of the user's device.
    /// </summary>
    public static string GetDeviceId()
    {
        string deviceId = string.Empty;
        deviceId = m_androidOS.CallStatic<string>("GetOSDeviceId");
        // The device id is written to the status log.
        Logger.LogStatus("OS", "Device ID = " + deviceId);
        return deviceId;
    }
	
	public static string GetAdvertisingId()
    {
        string AdvertisingId = string.Empty;
        // Both ad calls fetch the current activity each time and return their defaults (empty, or
        // false) when there is none.
        AndroidJavaClass httpClientClass = new AndroidJavaClass("com.SelnoDex.player.SelnoDexActivity");
        using (AndroidJavaObject httpClient = httpClientClass.CallStatic<AndroidJavaObject>("getCurrentActivity"))
        {
            if (httpClient != null)
            {
                AdvertisingId = httpClient.Call<string>("GetAdvertisingId");
            }
        }
        return AdvertisingId;
    }

    public static bool IsAdTrackingEnabled()
    {
        bool isAdTracking = false;
        AndroidJavaClass httpClientClass = new AndroidJavaClass("com.SelnoDex.player.SelnoDexActivity");
        using (AndroidJavaObject httpClient = httpClientClass.CallStatic<AndroidJavaObject>("getCurrentActivity"))
        {
            if (httpClient != null)
            {
                isAdTracking = httpClient.Call<bool>("IsAdTrackingEnabled");
            }
        }
        return isAdTracking;
    }

    /// <summary>
    /// True when Unity's persistent path differs from the directory the Java side reports.
    /// </summary>
    public static bool IsPersistentDataPathSuspect()
    {
        return ( GetStableFilesDirectory( true ) != Application.persistentDataPath );
    }

    /// <summary>
    /// a_suppressEditorSplit has no effect here.
    /// </summary>
    public static string GetStableFilesDirectory( bool a_suppressEditorSplit = false )
    {
        // Where the Java side gives no directory (a player that is not Android), the engine's own
        // persistent data folder is used.
        string directory = m_androidOS.CallStatic<string>( "GetInternalFilesDirectory" );
        return string.IsNullOrEmpty( directory ) ? Application.persistentDataPath : directory;
    }

	public static string GetAndroidExternalFilesDirectory()
    {
        return m_androidOS.CallStatic<string>("GetExternalFilesDirectory");
    }

    public static void VibrateDevice()
    {
        Handheld.Vibrate();
    }

    public static void OpenSettingsForApp()
    {
        m_androidOS.CallStatic("OpenAppSettings");
    }
}
