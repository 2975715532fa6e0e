/*
 * Startup component: caps the frame rate at 30, starts shader warm-up as a coroutine, then
 * instantiates each configured template under this object's transform at its position.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using Platform.Logging;
using Logger = Platform.Logging.Logger;

public class GameLoader : MonoBehaviour
{
    private const int TARGET_FRAME_RATE = 30;

    /// <summary>
    /// Template ids to instantiate at startup; entries equal to tid.NULL are skipped.
    /// </summary>
    [TemplateIDField(typeof(GameObject), "load GameObjects", "load GameObjects")]
    [SerializeField]
    private List<int> m_templateIDsToLoad;

    private void LockFrameRate()
    {
        Application.targetFrameRate = TARGET_FRAME_RATE;

        int screenHeight = Screen.height;
        int screenWidth = Screen.width;
        bool isScreenFullScreen = true;

        // Keeps the current screen size, forces full screen and asks for a 30 Hz refresh rate.
        Screen.SetResolution(screenWidth, screenHeight, isScreenFullScreen, TARGET_FRAME_RATE);
    }

    public void Start()
    {
        Logger.LogStatus("GameLoader", "Locking frame rate to 30fps");
        LockFrameRate();

        // The coroutine first yields one frame, so the warm-up runs after Start returns.
        Runnable.Run(WarmUpShaders(), "WarmUpShaders");

        if (m_templateIDsToLoad == null)
        {
            return;
        }

        foreach (int templateID in m_templateIDsToLoad)
        {
            if (templateID == tid.NULL)
            {
                continue;
            }

            // Templates that fail to instantiate are skipped without logging.
            GameObject instance = AssetFactory.Instance().InstantiateAsset(templateID);
            if (instance == null)
            {
                continue;
            }

            // Parented to the loader, so they are destroyed along with it, and moved to its world
            // position.
            instance.transform.SetParent(transform);
            instance.transform.position = transform.position;
        }
    }

    private IEnumerator WarmUpShaders()
    {
        yield return null;

        Logger.LogStatus("GameLoader", "Warming up shaders");

        Shader.WarmupAllShaders();

        Logger.LogStatus("GameLoader", "Shader warm up complete");
    }
}
