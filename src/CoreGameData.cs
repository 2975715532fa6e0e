/*
 * Keeps the localized notification texts for the login and patching flows in one scene singleton,
 * and exposes each through a read-only property. The fields are set only by Unity serialization
 * from the inspector, so each getter returns whatever was assigned there, or null if nothing was.
 * New instances come from CreateSingleton. It refuses to build a second instance and otherwise
 * instantiates the component from the asset factory template named by CORE_MANAGERS_TID. The class
 * also answers true to the base singleton's DestroyGameObjectOnQuit setting.
 */
using Platform.Logging;

/// <summary>
/// A singleton class holding core game data, such as the login and patching messages.
/// </summary>
public class CoreGameData : Platform.Utility.MonoSingleton<CoreGameData>
{
    #region constants
    /// <summary>
    /// Category string passed to Logger for every error this class reports.
    /// </summary>
    public const string SUBSYSTEM = "CoreGameData";

    /* Template IDs */
    public const int CORE_MANAGERS_TID = 588165808;
    #endregion constants

#pragma warning disable 169 // these properties are initialized with constant expressions by the 
// unity editor
    #region fields

    #region login messages

    [UnityEngine.Header("Login Messages")]
    [UnityEngine.Tooltip("Notification displayed when an internal error occurs during login.")]
    [UnityEngine.SerializeField]
    private LocalizationText m_messageInternalError;

    [UnityEngine.SerializeField]
    [UnityEngine.Tooltip("Notification displayed when the network is unavailable.")]
    private LocalizationText m_messageNetworkUnavailable;

    [UnityEngine.Tooltip("Notification displayed when a user conflict is detected by persistence.")]
    [UnityEngine.SerializeField]
    private LocalizationText m_messageUserConflict;

    [UnityEngine.Tooltip("Notification displayed when the player attempts to log out of Facebook when they are already logged in (TITLE)")]
    [UnityEngine.SerializeField]
    private LocalizationText m_messageLogOutTitle;

    [UnityEngine.SerializeField]
    [UnityEngine.Tooltip("Notification displayed when the player attempts to log out of Facebook when they are already logged in (BODY)")]
    private LocalizationText m_messageLogOutBody;

    [UnityEngine.Tooltip("Notification displayed when the player wants to log out Facebook asking them if they want to start a new game (TITLE)")]
    [UnityEngine.SerializeField]
    private LocalizationText m_messageNewGameTitle;

    [UnityEngine.Tooltip("Notification displayed when the player wants to log out Facebook asking them if they want to start a new game (BODY)")]
    [UnityEngine.SerializeField]
    private LocalizationText m_messageNewGameBody;

    /// <summary>
    /// The "CSR Settings" header sits on this field, so in the inspector the obsolete-data message
    /// appears under that heading rather than with the other login messages.
    /// </summary>
    [UnityEngine.SerializeField]
    [UnityEngine.Tooltip("Notification displayed when persistent data is obsolete and will be deleted.")]
    [UnityEngine.Header("CSR Settings")]
    private LocalizationText m_messageObsoleteData;

    #endregion login messages

    #region patching messages

    /// <summary>
    /// Starts a separate inspector group; the two patching fields below form a title and body pair.
    /// </summary>
    [UnityEngine.Header("Patching Messages")]
    [UnityEngine.Tooltip("Notification displayed when the player is about to start patching during game play (TITLE)")]
    [UnityEngine.SerializeField]
    private LocalizationText m_messagePatchingNeededTitle;

    [UnityEngine.SerializeField]
    [UnityEngine.Tooltip("Notification displayed when the player is about to start patching during game play (BODY)")]
    private LocalizationText m_messagePatchingNeededBody;
    #endregion patching messages

    #endregion fields
#pragma warning restore 169

    #region properties

    /// <summary>
    /// The properties have no setters, so code can read the inspector-assigned texts but never
    /// replace them at runtime.
    /// </summary>
    public LocalizationText MessageInternalError
    {
        get { return m_messageInternalError; }
    }

    public LocalizationText MessageNetworkUnavailable
    {
        get { return m_messageNetworkUnavailable; }
    }

    public LocalizationText MessageUserConflict
    {
        get { return m_messageUserConflict; }
    }

    public LocalizationText MessageLogOutTitle
    {
        get { return m_messageLogOutTitle; }
    }

    public LocalizationText MessageLogOutBody
    {
        get { return m_messageLogOutBody; }
    }

    public LocalizationText MessageNewGameTitle
    {
        get { return m_messageNewGameTitle; }
    }

    public LocalizationText MessageNewGameBody
    {
        get { return m_messageNewGameBody; }
    }

    public LocalizationText MessageObsoleteData
    {
        get { return m_messageObsoleteData; }
    }

    public LocalizationText MessagePatchingNeededTitle
    {
        get { return m_messagePatchingNeededTitle; }
    }

    public LocalizationText MessagePatchingNeededBody
    {
        get { return m_messagePatchingNeededBody; }
    }

    protected override bool DestroyGameObjectOnQuit
    {
        /* This is true, because the asset loader isn't running on the START of the game currently,
    * so an instance really does need to be destroyed when transitioning from the loader to the game
    * since so little of the loader is a singleton currently.
    */
        get { return true; }
    }

    #endregion properties

    #region singleton creation

    /// <summary>
    /// Guards against duplicates. If the singleton already has an instance, it logs an error and
    /// returns null instead of instantiating another component. Otherwise the asset factory builds
    /// the core managers template and returns its CoreGameData component.
    /// </summary>
    private static CoreGameData CreateSingleton()
    {
        if (Platform.Utility.MonoSingleton<CoreGameData>.HasInstance)
        {
            Logger.LogError(SUBSYSTEM, "Attempt to create CoreGameData that already exists");
            return null;
        }

        // The component is taken from the object instantiated for template CORE_MANAGERS_TID, so
        // that template must carry a CoreGameData component.
        return AssetFactory.Instance().InstantiateComponent<CoreGameData>(CORE_MANAGERS_TID);
    }
    #endregion singleton creation
}
