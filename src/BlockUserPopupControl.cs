/*
 * Opens a popup where the local player types a handle name to block another player, and then
 * carries out the block. DisplayWindow creates the popup and parents it to a canvas. The button
 * calls OnClickBlockUser, which passes the typed text to BlockUserByName. That method looks the
 * name up asynchronously, and its callback either shows a message popup or blocks the user and
 * destroys this popup.
 */
using Platform.Login.AuthV1;
using Platform.Utility;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;

public class BlockUserPopupControl : MonoBehaviour
{
    public const string SUBSYSTEM = "BlockUserPopupControl";
    const int BLOCKED_USER_TID = 2105466727;

    [SerializeField] private InputField m_inputField;
    [Tooltip("Message displayed when attempting to block someone who is already blocked.")]
    [SerializeField] LocalizationText m_alreadyBlocked;
    [Tooltip("Message displayed when searching for a user that does not exist.")]
    [SerializeField] LocalizationText m_nonexistentUser;
    [Tooltip("Message displayed when attempting to block the local player")]
    [SerializeField] LocalizationText m_self;

    /// <summary>
    /// Logs an error and returns null when the factory cannot create the component, so callers must
    /// check the result before using the window.
    /// </summary>
    public static BlockUserPopupControl DisplayWindow()
    {
        BlockUserPopupControl window = AssetFactory.Instance().InstantiateComponent <BlockUserPopupControl>(BLOCKED_USER_TID);
       
        if (window == null)
        {
            Platform.Logging.Logger.LogError(SUBSYSTEM, $"DisplayWindow - Unable to create object using AssetPath - {BLOCKED_USER_TID}");
            return null;
        }

        RectTransform rectTransform = window.GetComponent<RectTransform>();

        // Prefers the UI manager's canvas. When the game or its UI manager is absent, it falls
        // back to the first Canvas found in the scene.
        Transform targetTransform;
        if (Game.instance != null && Game.instance.uiManager != null)
        {
            targetTransform = Game.instance.uiManager.Canvas.transform;
        }
        else
        {
            targetTransform = (UnityEngine.Object.FindObjectOfType(typeof(Canvas)) as Canvas).transform;
        }

        EverUIUtils.SetParent(rectTransform, targetTransform, a_keepLocal: false);

        return window;
    }

    /// <summary>
    /// A null or empty name returns without any message. The lookup is asynchronous, so the result
    /// is handled in the callback, and only the first returned profile is considered.
    /// </summary>
    public void BlockUserByName(string a_playerHandleName)
    {
        if (string.IsNullOrEmpty(a_playerHandleName))
            return;

        KIWrapSocial social = Social.Active as KIWrapSocial;
        social.LoadUsersByHandleName(
            new string[] { a_playerHandleName },
            delegate(IUserProfile[] a_users)
            {
                // The NAME argument puts the typed name into whichever message is shown.
                L10N.MadlibBlock args = new L10N.MadlibBlock();
                args.AddArg("NAME", a_playerHandleName);

                if (!a_users.IsNullOrEmpty())
                {
                    KIWrapLocalUser kiUser = Social.localUser as KIWrapLocalUser;

                    // When the local user has no player handle, the callback ends without showing
                    // anything.
                    if (kiUser.playerHandle != null)
                    {
                        KIWrapUser blockUser = a_users[0] as KIWrapUser;

                        // This check comes before the blocked-list check, so typing one's own name
                        // shows the self message rather than reaching BlockUser.
                        if (blockUser is KIWrapLocalUser)
                        {
                            GenericPopupControl.DisplayWindow(null, m_self.GetStringWithFormat(args), GenericPopupControl.ButtonType.OK);
                        }
                        else if (kiUser.playerHandle.HasBlockedUser(blockUser))
                        {
                            GenericPopupControl.DisplayWindow(null, m_alreadyBlocked.GetStringWithFormat(args), GenericPopupControl.ButtonType.OK);
                        }
                        else
                        {
                            kiUser.playerHandle.BlockUser(blockUser);
                            // The popup closes only after a successful block; the message cases
                            // leave it open so the name can be changed and tried again.
                            OnClickExit();
                        }
                    }
                }
                else
                {
                    GenericPopupControl.DisplayWindow(null, m_nonexistentUser.GetStringWithFormat(args), GenericPopupControl.ButtonType.OK);
                }
            });
    }

    public void OnClickBlockUser()
    {
        if(m_inputField == null)
        {
            return;
        }

        BlockUserByName(m_inputField.text);
    }

    public void OnClickExit()
    {
        Destroy(gameObject);
    }
}
