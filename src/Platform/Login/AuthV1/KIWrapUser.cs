/*
 * Wraps a Unity IUserProfile so profile fields pass straight through. Image work goes either to
 * the profile's optional IUserProfileExt or to an attached PlayerHandle, depending on which
 * load-parameter type is used. The provider-specific accessors compare the provider against the
 * active KIWrapSocial and return a neutral value for any other provider. SetPlayerHandle keeps a
 * LocalPlayerHandle on a KIWrapLocalUser only, and chooses between installing a new handle and
 * copying into the existing one.
 */
using Platform.Login.AuthV1;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace Platform.Login.AuthV1
{
    public class KIWrapUser : IUserProfile, IAuthUser, IUserProfileExt
    {
        IUserProfile        m_internal;
        IUserProfileExt     m_internalExt;
        PlayerHandle        m_playerHandle;

        public KIWrapUser(IUserProfile a_user)
        {
            m_internal = a_user;
            // Null when the profile lacks the extension; the image methods then fall back or
            // report false.
            m_internalExt = m_internal as IUserProfileExt;
        }
                
        protected IUserProfile Internal
        {
            get
            {
                return m_internal;                
            }
        }

        public virtual string id
        {
            get
            {
                return Internal.id;
            }
        }

        public virtual Texture2D image
        {
            get
            {
                return Internal.image;
            }
        }

        public virtual bool isFriend
        {
            get
            {
                return Internal.isFriend;
            }
        }

        public virtual UserState state
        {
            get
            {
                return Internal.state;
            }
        }

        public virtual string userName
        {
            get
            {
                return Internal.userName;
            }
        }

        /// <summary>
        /// Clears the social image and the player handle's image, each only when it is available.
        /// </summary>
        public void ClearImage()
        {
            if (m_internalExt != null)
            {
                m_internalExt.ClearImage();
            }

            if (playerHandle != null)
            {
                playerHandle.ClearImage();
            }
        }

        public void LoadImage(SocialUser.ImageLoadParams a_params, System.Action<bool> a_callback = null)
        {
            if (m_internalExt != null)
            {
                m_internalExt.LoadImage(a_params, a_callback);
            }
            else if (a_callback != null)
            {
                a_callback(false);
            }
        }

        public void LoadImage(PlayerHandle.AvatarImageLoadParams a_params, System.Action<bool> a_callback = null)
        {
            if (playerHandle != null)
            {
                playerHandle.LoadImage(a_params, a_callback);
            }
            else if (a_callback != null)
            {
                a_callback(false);
            }
        }

        /// <summary>
        /// The explicit interface path for the generic parameter type always throws; callers must
        /// use one of the typed overloads.
        /// </summary>
        void IUserProfileExt.LoadImage(SocialImageLoadParams a_params, System.Action<bool> a_callback)
        {
            throw new System.NotSupportedException();
        }

        public bool IsImageLoaded(SocialUser.ImageLoadParams a_params)
        {
            if (m_internalExt != null)
            {
                return m_internalExt.IsImageLoaded(a_params);
            }

            // Without the extension, a non-null image counts as loaded.
            return (Internal.image != null);
        }

        public bool IsImageLoaded(PlayerHandle.AvatarImageLoadParams a_params)
        {
            if (playerHandle != null)
            {
                return playerHandle.IsImageLoaded(a_params);
            }

            return false;
        }

        bool IUserProfileExt.IsImageLoaded(SocialImageLoadParams a_params)
        {
            throw new System.NotSupportedException();
        }

        public PlayerHandle playerHandle
        {
            get
            {
                return m_playerHandle;
            }
        }

        /// <summary>
        /// Relies on Social.Active being a KIWrapSocial. For any other provider, the string "0" is
        /// returned instead of the id.
        /// </summary>
        public string GetAccountID(AuthenProvider a_providerID)
        {
            KIWrapSocial wrapSocial = Social.Active as KIWrapSocial;
            if (a_providerID != wrapSocial.ProviderID)
            {
                return "0";
            }

            return id;
        }

        /// <summary>
        /// Same provider check as GetAccountID, but a mismatch gives null.
        /// </summary>
        public Texture2D GetAccountImage(AuthenProvider a_providerID)
        {
            KIWrapSocial wrapSocial = Social.Active as KIWrapSocial;
            if (a_providerID != wrapSocial.ProviderID)
            {
                return null;
            }

            return image;
        }

        public string GetAccountUserName(AuthenProvider a_providerID)
        {
            KIWrapSocial wrapSocial = Social.Active as KIWrapSocial;
            if (a_providerID != wrapSocial.ProviderID)
            {
                return null;
            }

            return userName;
        }

        public bool IsAccountFriend(AuthenProvider a_providerID)
        {
            KIWrapSocial wrapSocial = Social.Active as KIWrapSocial;
            if (a_providerID != wrapSocial.ProviderID)
            {
                return false;
            }

            return isFriend;
        }

        /// <summary>
        /// For another provider, no load starts and the callback receives false.
        /// </summary>
        public void LoadAccountImage(AuthenProvider a_providerID, SocialUser.ImageLoadParams a_params, System.Action<bool> OnImageLoaded = null)
        {
            KIWrapSocial wrapSocial = Social.Active as KIWrapSocial;
            if (a_providerID != wrapSocial.ProviderID)
            {
                if (OnImageLoaded != null)
                {
                    OnImageLoaded(false);
                }
            }
            else
            {
                LoadImage(a_params, OnImageLoaded);
            }
        }

        /// <summary>
        /// Update keeps the existing handle object and copies into it when one is set; Replace
        /// always installs the given object.
        /// </summary>
        public void UpdatePlayerHandle(PlayerHandle a_playerHandle)
        {
            SetPlayerHandle(a_playerHandle, false);
        }

        public void ReplacePlayerHandle(PlayerHandle a_playerHandle)
        {
            SetPlayerHandle(a_playerHandle, true);
        }

        /// <summary>
        /// First enforces the type rule: a LocalPlayerHandle is accepted only on a KIWrapLocalUser,
        /// which in turn accepts no other handle type. The given object is installed when
        /// replacing, when no handle exists yet, or when clearing with null; otherwise its fields
        /// are copied into the existing handle. A newly installed LocalPlayerHandle is polled at
        /// once. For example, Update with a handle while one exists calls CopyFrom, and Update with
        /// null clears the handle.
        /// </summary>
        protected void SetPlayerHandle(PlayerHandle a_playerHandle, bool a_replace)
        {
            if (a_playerHandle != null)
            {
                if (a_playerHandle is LocalPlayerHandle)
                {
                    if (!(this is KIWrapLocalUser))
                    {
                        throw new System.ArgumentException("KIWrapUser.SetPlayerHandle cannot set a LocalPlayerHandle");
                    }
                }
                else
                {
                    if (this is KIWrapLocalUser)
                    {
                        throw new System.ArgumentException("KIWrapLocalUser.SetPlayerHandle must set a LocalPlayerHandle");
                    }
                }
            }

            if (a_replace || m_playerHandle == null || a_playerHandle == null)
            {
                m_playerHandle = a_playerHandle;

                LocalPlayerHandle localPlayerHandle = m_playerHandle as LocalPlayerHandle;
                if (localPlayerHandle != null)
                {
                    localPlayerHandle.PollNow();
                }
            }
            else
            {
                m_playerHandle.CopyFrom(a_playerHandle);
            }
        }
    }
} // namespace Platform.Login.AuthV1
