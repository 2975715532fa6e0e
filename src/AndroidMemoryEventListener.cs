using UnityEngine;

/// <summary>
/// Hears the Android activity's memory warnings (android.content.ComponentCallbacks2) and passes
/// them on to the callbacks registered through OS. Where there is no activity, none arrive.
/// </summary>
public class AndroidMemoryEventListener : AndroidJavaProxy
{
    private static AndroidMemoryEventListener sm_instance;

    private OS.LowMemoryCallback m_lowMemoryCallback;
    private OS.TrimMemoryCallback m_trimMemoryCallback;

    private AndroidMemoryEventListener() : base("android.content.ComponentCallbacks2")
    {
        AndroidJavaClass unityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject activity = unityClass.GetStatic<AndroidJavaObject>("currentActivity");
        if (activity != null)
        {
            activity.Call("registerComponentCallbacks", this);
        }
    }

    public static AndroidMemoryEventListener Instance()
    {
        if (sm_instance == null)
        {
            sm_instance = new AndroidMemoryEventListener();
        }
        return sm_instance;
    }

    public void RegisterLowMemoryCallback(OS.LowMemoryCallback a_callback)
    {
        m_lowMemoryCallback += a_callback;
    }

    public void RegisterTrimMemoryCallback(OS.TrimMemoryCallback a_callback)
    {
        m_trimMemoryCallback += a_callback;
    }

    // Called from the Java side.
    public void onLowMemory()
    {
        if (m_lowMemoryCallback != null)
        {
            m_lowMemoryCallback();
        }
    }

    // Called from the Java side with the platform's trim level.
    public void onTrimMemory(int a_level)
    {
        if (m_trimMemoryCallback != null)
        {
            m_trimMemoryCallback(a_level);
        }
    }

    // The interface's third call; nothing here listens to it.
    public void onConfigurationChanged(AndroidJavaObject a_configuration)
    {
    }
}
