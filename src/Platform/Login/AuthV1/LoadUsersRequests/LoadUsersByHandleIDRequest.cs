/*
 * Resolves handle IDs into user profiles through the same shared caches. OnProcess loads player
 * handles for IDs missing from m_usersByHandleID and waits on m_complete. LoadHandles_CB asks the
 * provider for profiles of valid, non-anonymous account IDs not yet cached and caches them. It
 * then links each returned handle to a user by the same precedence as the account-ID request.
 * Finally it calls OnComplete to deliver the cached users and release the wait.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SocialPlatforms;

namespace Platform.Login.AuthV1.LoadUsersRequests
{
    public class LoadUsersByHandleIDRequest : RequestQueue
    {

        /// <summary>
        /// Distinct handle IDs; null when the caller passes null.
        /// </summary>
        private string[] m_data;
        private System.Action<IUserProfile[]> m_callback;
        private KIWrapSocial.SocialUserData m_social;
        private bool m_complete;

        public LoadUsersByHandleIDRequest( KIWrapSocial.SocialUserData a_social, string[] a_handleIDs, System.Action<IUserProfile[]> a_callback )
        {
            m_data = a_handleIDs == null ? null : a_handleIDs.Distinct().ToArray();
            m_callback = a_callback;
            m_social = a_social;
        }

        /// <summary>
        /// Private static queue shared by every instance of this class.
        /// </summary>
        private static Queue<RequestQueue> m_requestQueue = new Queue<RequestQueue>();
        protected override Queue<RequestQueue> InternalQueue
        {
            get { return m_requestQueue; }
        }


        protected override bool IsComplete()
        {
            // True when nothing was requested or every handle ID has a cached user with a
            // playerHandle; a cached entry without one still counts as pending.
            if (m_data != null && m_data.Length > 0)
            {
                foreach (string id in m_data)
                {
                    KIWrapUser user;
                    if (!m_social.m_usersByHandleID.TryGetValue(KIWrapSocial.GetHashFromID(id), out user) || user.playerHandle == null)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        protected override System.Collections.IEnumerator OnProcess()
        {
            m_complete = false;

            List<string> userIDs = new List<string>(m_data.Length);
            foreach (string id in m_data)
            {
                KIWrapUser user;
                // IDs already cached by handle ID are not requested again, even if that user's
                // playerHandle is null.
                if (!m_social.m_usersByHandleID.TryGetValue(KIWrapSocial.GetHashFromID(id), out user))
                {
                    userIDs.Add(id);
                }
            }

            // LoadHandles_CB continues the work; the loop below waits for OnComplete to set
            // m_complete.
            PlayerHandle.LoadPlayerHandlesByHandleID(userIDs.ToArray(), LoadHandles_CB);

            while (!m_complete) yield return null;
        }

        protected override void OnComplete()
        {
            if (m_callback != null)
            {
                // Users come back in request order; handle IDs that resolved to nothing are
                // omitted, so the array may be shorter.
                List<IUserProfile> users = new List<IUserProfile>();

                if (!m_data.IsNullOrEmpty())
                {
                    foreach (string id in m_data)
                    {
                        KIWrapUser user;
                        if (m_social.m_usersByHandleID.TryGetValue(KIWrapSocial.GetHashFromID(id), out user))
                        {
                            users.Add(user);
                        }
                    }
                }

                m_callback(users.ToArray());
                m_callback = null;
            }

            m_complete = true;
        }

        private void LoadHandles_CB(PlayerHandle[] a_handles)
        {
            // With no handles returned, OnComplete runs straight away and the caller gets only
            // users already cached.
            if (!a_handles.IsNullOrEmpty())
            {
                List<string> accountIDs = new List<string>(a_handles.Length);
                foreach (PlayerHandle handle in a_handles)
                {
                    KIWrapUser user;
                    string accountID = handle.GetAccountID(m_social.m_providerID);
                    // Anonymous account IDs are not sent to the provider; when uncached they get a
                    // user from Anon.CreateAnonymousUser in the loop below.
                    if (AccountUtility.IsValidAccountID(accountID) && !Anon.IsAnonymousUser(accountID) && !m_social.m_usersByAccountID.TryGetValue(KIWrapSocial.GetHashFromID(accountID), out user))
                    {
                        accountIDs.Add(accountID);
                    }
                }

                // Called even with an empty list; the rest of the work happens in this callback.
                m_social.m_internalSocial.LoadUsers(accountIDs.ToArray(), a_users =>
                {
                    if (!a_users.IsNullOrEmpty())
                    {
                        foreach (IUserProfile profile in a_users)
                        {
                            int hash = KIWrapSocial.GetHashFromID(profile.id);
                            // Existing account entries are kept; the local profile maps to the
                            // shared Social.localUser rather than a new wrapper.
                            if (!m_social.m_usersByAccountID.ContainsKey(hash))
                            {
                                if (profile is ILocalUser)
                                {
                                    m_social.m_usersByAccountID[hash] = UnityEngine.Social.localUser as KIWrapLocalUser;
                                }
                                else
                                {
                                    m_social.m_usersByAccountID[hash] = new KIWrapUser(profile);
                                }
                            }
                        }
                    }

                    foreach (PlayerHandle handle in a_handles)
                    {
                        KIWrapUser user;
                        string accountID = handle.GetAccountID(m_social.m_providerID);
                        // Precedence: user cached by valid account ID, then by handle ID, then the
                        // local user for a LocalPlayerHandle, then a new anonymous user.
                        if (!AccountUtility.IsValidAccountID(accountID) || !m_social.m_usersByAccountID.TryGetValue(KIWrapSocial.GetHashFromID(accountID), out user))
                        {
                            if (!m_social.m_usersByHandleID.TryGetValue(KIWrapSocial.GetHashFromID(handle.id), out user))
                            {
                                if (handle is LocalPlayerHandle)
                                {
                                    user = UnityEngine.Social.localUser as KIWrapLocalUser;
                                }
                                else
                                {
                                    user = new KIWrapUser(Anon.CreateAnonymousUser(accountID));
                                }
                            }
                        }

                        user.UpdatePlayerHandle(handle);

                        // Overwrites any earlier entry so later handle lookups see the updated
                        // user.
                        m_social.m_usersByHandleID[KIWrapSocial.GetHashFromID(handle.id)] = user;
                    }

                    OnComplete();
                });

            }
            else
            {
                OnComplete();
            }
        }

    }
}
