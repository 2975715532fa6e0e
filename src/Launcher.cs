using System.Collections;
using Platform;
using Platform.Utility;
using Platform.Logging;
using Platform.Security;

internal class Launcher : UnityEngine.MonoBehaviour
{
    public void Start ()
	{
        // Loading starts straight into the "newmain" zone.
        Initialize(GAME_ZONE_NAME);   
	}

    private const string SUBSYSTEM = "Launcher";
    private const string GAME_ZONE_NAME = "newmain";
    private const int TITLE_MENU_TID = 216384425;
    private static TitleMenu Menu;

    public static bool IsInitialized { get; private set; }
    private static bool TitleScreenPlay { get; set; }
    private static bool PlayerHandleUpdated { get; set; }

    public static void Initialize(string a_sceneName=null)
    {
        Runnable.Run(LoadClient(a_sceneName), "LoadClient");
    }

    private static IEnumerator LoadClient(string a_sceneName)
    {
        // wait until after loading screen is up to do anything
        yield return null;

        // Set before any other subsystem starts, so later encrypted data uses this directory.
        Encryption.PersistDataPath = OS.GetStableFilesDirectory(false);

        Singleton<Connectivity>.Instance();

        Logger.LogStatus(SUBSYSTEM, "Loading ClientConfig");
        ClientConfig.Instance();

        while (ClientConfig.Instance().IsInitialized == false)
        {
            yield return null;
        }        

        Logger.LogStatus(SUBSYSTEM, "Starting GameClient");
        // start GameClient initialization in the background
        Runnable.Run(MonoSingleton<GameClient>.Instance.Initialize(), "Initialize");

        // Each stage waits on the previous one: config, then GameClient, then login, then player
        // handle.
        while (GameClient.IsInitialized == false)
        {
            yield return null;
        }

        Logger.LogStatus(SUBSYSTEM, "Warming up shaders");
        UnityEngine.Shader.WarmupAllShaders();
        Logger.LogStatus(SUBSYSTEM, "Shader warm up complete");

        // if this is the first run show the title screen
        if (FirstRun.GetLaunchType(ClientConfig.Instance().Get<string>("AppVersion", null)) == LaunchType.FIRST_RUN)
        {
            ShowTitleMenu(true);
            // On a first run, loading stays here until Play is pressed, or a title menu load
            // failure sets the same flag.
            while (TitleScreenPlay == false)
            {
                yield return null;
            }
        }

        // make sure we are logged in to the login server
        if (GameClient.LoginManagerInitialized == false)
        {
            // If automatic login cannot start, the coroutine ends and no zone is ever started.
            if (GameClient.LoginAuto() == false)
            {
                Logger.LogError(SUBSYSTEM, "Failed to login");
                yield break;
            }
            while (GameClient.LoginManagerInitialized == false)
            {
                yield return null;
            }
        }

        // if this is first run and we don't have a player handle, show the title screen until we get online
        if (MonoSingleton<EverUserManager>.Instance.HasLocalPlayerHandle == false)
        {
            ShowTitleMenu(false); // display the title screen without the play button
            MonoSingleton<LoginManager>.Instance.OnReady += OnLoggedIn; // register for the login event
            // VerifyPlayerHandle is retried until a handle exists; each attempt waits for
            // OnHandleCreated or OnLoggedIn to set the flag.
            while (MonoSingleton<EverUserManager>.Instance.HasLocalPlayerHandle == false)
            {
                // The flag is cleared before each attempt so a stale true from an earlier callback
                // cannot skip the wait.
                PlayerHandleUpdated = false; // reset in case OnLoggedIn has already been called
                MonoSingleton<EverUserManager>.Instance.VerifyPlayerHandle(OnHandleCreated);
                while (PlayerHandleUpdated == false)
                {
                    yield return null;
                }
            }
            // Unregistered after the loop so OnLoggedIn stops changing the flag once a handle
            // exists.
            MonoSingleton<LoginManager>.Instance.OnReady -= OnLoggedIn; // unregister for the event
        }
        
        CloseTitleMenu();   // make sure we close the title screen if not already closed

        LoadingScreen.CreateLoadingScreen(null); // get the actual loading screen set up if not already
        while (LoadingScreen.IsInitialized == false)
        {
            yield return null;
        }
        
        // Set only after the loading screen is ready; nothing sets it back to false.
        IsInitialized = true;

        Logger.LogStatus("IDFA", string.Format("IDFA: {0} - Ad enabled: {1}", OS.GetAdvertisingId(), OS.IsAdTrackingEnabled()));

        // go to scene
        Logger.LogStatus(SUBSYSTEM, "Starting zone " + a_sceneName);
        // A null or empty scene name leaves the client initialised without starting a zone.
        if (string.IsNullOrEmpty(a_sceneName) == false)
        {
            MonoSingleton<GameClient>.Instance.StartZone(a_sceneName);
        }
    }

    // when login is complete, see if there is a facebook token, and if so flag that a player handle is on the way
    private static void OnLoggedIn()
    {        
        // A Facebook login counts as a handle on the way and ends the current wait, and the outer
        // loop then checks the handle again.
        if (LoginManager.IsLoggedInToFacebook() && PlayerHandleUpdated == false)
        {
            PlayerHandleUpdated = true;
        }
    }

    private static void ShowTitleMenu(bool a_bShowPlayButton)
    {
        if (Menu == null)
        {
            // show title asset
            Menu = AssetFactory.Instance().InstantiateComponent<TitleMenu>(TITLE_MENU_TID);
            // Setting the play flag here keeps LoadClient from waiting forever on a menu that
            // never appeared.
            if (Menu == null)
            {
                Logger.LogError(SUBSYSTEM, "Failed to load title menu");
                TitleScreenPlay = true; // signal that the play button has been pressed
                return;
            }
            // OnPressPlay is wired only when the menu is first created; later calls only change
            // the Play button's visibility.
            Menu.Initialize(OnPressPlay);   // setup the callback when the play screen is hit
        }

        // if a_bShowPlayButton, show the play button, otherwise hide it
        if (a_bShowPlayButton)
        {
            Menu.ShowPlayButton();
        }
        else
        {
            Menu.HidePlayButton();
        }
    }

    private static void CloseTitleMenu()
    {
        if (Menu == null)
        {
            return;
        }

        UnityEngine.Object.DestroyObject(Menu.gameObject);
        Menu = null;
    }

    private static void OnPressPlay()
    {
        TitleScreenPlay = true;
        Menu.HidePlayButton();
    }

    private static void OnHandleCreated()
    {
        PlayerHandleUpdated = true;
        if (MonoSingleton<FriendManager>.HasInstance)
        {
            MonoSingleton<FriendManager>.Instance.AddDefaultRecommendedFriends();
        }
    }
}
