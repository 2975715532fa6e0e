/*
 * Resolves player handle names into user profiles through the shared caches. Names are matched
 * case-insensitively by scanning every cached user's playerHandle.userName, so each check grows
 * with the size of m_usersByHandleID. OnProcess loads handles for names with no match and waits on
 * m_complete. LoadHandles_CB fetches profiles for valid, non-anonymous account IDs not yet cached,
 * links each handle to a user and indexes it by handle ID. OnComplete then delivers the matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SocialPlatforms;

namespace Platform.Login.AuthV1.LoadUsersRequests
{
    public class LoadUsersByHandleNameRequest : RequestQueue
    {

        /// <summary>
        /// Distinct names; null when the caller passes null. Distinct is case-sensitive, so "Bob"
        /// and "bob" both stay.
        /// </summary>
        private string[] m_data;
        private System.Action<IUserProfile[]> m_callback;
        private KIWrapSocial.SocialUserData m_social;
        private bool m_complete;

        public LoadUsersByHandleNameRequest(KIWrapSocial.SocialUserData a_social, string[] a_handleNames, System.Action<IUserProfile[]> a_callback)
        {
            m_data = a_handleNames == null ? null : a_handleNames.Distinct().ToArray();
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
            // True when nothing was requested or every name matches some cached user's handle
            // name.
            if (!m_data.IsNullOrEmpty())
            {
                foreach (string name in m_data)
                {
                    bool found = false;
                    KIWrapUser user;
                    foreach (KIWrapUser user1 in m_social.m_usersByHandleID.Values)
                    {
                        user = user1;
                        // Compare with ignoreCase true returns 0 for names differing only in case,
                        // e.g. "Alice" and "alice". It reads playerHandle on every cached user;
                        // each entry these requests add has just been given a handle through
                        // UpdatePlayerHandle.
                        if (string.Compare(user.playerHandle.userName, name, true) == 0)
                        {
                            found = true;
                            break;
                        }
                    }

                    if (!found)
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

            // Only names with no case-insensitive match among cached users are sent for handle
            // lookup.
            List<string> userNames = new List<string>(m_data.Length);
            foreach (string name in m_data)
            {
                bool found = false;
                foreach (KIWrapUser user in m_social.m_usersByHandleID.Values)
                {
                    if (string.Compare(user.playerHandle.userName, name, true) == 0)
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    userNames.Add(name);
                }
            }

            // LoadHandles_CB continues the work; the loop waits until OnComplete sets m_complete.
            PlayerHandle.LoadPlayerHandlesByHandleName(userNames.ToArray(), LoadHandles_CB);

            while (!m_complete) yield return null;
        }

        protected override void OnComplete()
        {
            if (m_callback != null)
            {
                List<IUserProfile> users = new List<IUserProfile>();

                if (!m_data.IsNullOrEmpty())
                {
                    // Each name contributes the first cached user whose handle name matches, in
                    // the cache's iteration order; unmatched names are skipped. Because m_data is
                    // deduplicated case-sensitively, "Bob" and "bob" both match the same user and
                    // add it twice.
                    foreach (string name in m_data)
                    {
                        KIWrapUser user;
                        foreach (KIWrapUser user1 in m_social.m_usersByHandleID.Values)
                        {
                            user = user1;
                            if (string.Compare(user.playerHandle.userName, name, true) == 0)
                            {
                                users.Add(user);
                                break;
                            }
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
            // No handles found means OnComplete runs at once with whatever the cache already
            // matches.
            if (!a_handles.IsNullOrEmpty())
            {
                List<string> accountIDs = new List<string>(a_handles.Length);
                foreach (PlayerHandle handle in a_handles)
                {
                    KIWrapUser user;
                    string accountID = handle.GetAccountID(m_social.m_providerID);
                    // Anonymous account IDs are not sent; uncached ones get a user from
                    // Anon.CreateAnonymousUser below.
                    if (AccountUtility.IsValidAccountID(accountID) && !Anon.IsAnonymousUser(accountID) && !m_social.m_usersByAccountID.TryGetValue(KIWrapSocial.GetHashFromID(accountID), out user))
                    {
                        accountIDs.Add(accountID);
                    }
                }

                // Called even with an empty list; completion happens inside this callback.
                m_social.m_internalSocial.LoadUsers(accountIDs.ToArray(), a_users =>
                {
                    if (!a_users.IsNullOrEmpty())
                    {
                        foreach (IUserProfile profile in a_users)
                        {
                            int hash = KIWrapSocial.GetHashFromID(profile.id);
                            // Existing account entries are kept; the local profile maps to the
                            // shared Social.localUser.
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

                        // Indexing by handle ID is what lets the name scans above find this user
                        // on later calls.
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
