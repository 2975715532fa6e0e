/*
 * Resolves account IDs or player handles into user profiles for one social provider. It fills the
 * shared SocialUserData caches, which are keyed by hashed account ID and by hashed handle ID.
 * OnProcess asks the provider for uncached profiles and then waits for m_complete. LoadUsers_CB
 * caches those profiles, first fetching handles when only account IDs were given. StoreUsers then
 * links each handle to a user and calls OnComplete, which passes the cached users to the caller
 * and sets m_complete.
 */
using UnityEngine.SocialPlatforms;
using System.Collections.Generic;
using System.Linq;
using System;

namespace Platform.Login.AuthV1.LoadUsersRequests
{
    public class LoadUsersByAccountIDRequest : RequestQueue
    {

        /// <summary>
        /// Distinct account IDs to resolve; null when the ID list is null or the handle list is
        /// absent or empty.
        /// </summary>
        private string[] m_data;
        /// <summary>
        /// Non-null handles from the caller, deduplicated; null for the account-ID constructor, so
        /// LoadUsers_CB fetches handles itself.
        /// </summary>
        private PlayerHandle[] m_handles;
        private System.Action<IUserProfile[]> m_callback;
        private KIWrapSocial.SocialUserData m_social;
        private bool m_complete;

        public LoadUsersByAccountIDRequest( KIWrapSocial.SocialUserData a_social, string[] a_accountIDs, System.Action<IUserProfile[]> a_callback )
        {
            m_social = a_social;
            // Duplicates collapse so each ID is requested once: {a, b, a} becomes {a, b}.
            m_data = a_accountIDs == null ? null : a_accountIDs.Distinct().ToArray();
            m_handles = null;
            m_callback = a_callback;
        }

        public LoadUsersByAccountIDRequest(KIWrapSocial.SocialUserData a_social, PlayerHandle[] a_handles, System.Action<IUserProfile[]> a_callback )
        {
            m_social = a_social;
            

            if (a_handles.IsNullOrEmpty())
            {
                m_data = null;
                m_handles = null;
            }
            else
            {
                m_handles = a_handles.Where(a_playerHandle => a_playerHandle != null).Distinct().ToArray();
                // Account IDs are read from each handle for this provider and deduplicated again,
                // so two handles on one account give one ID.
                m_data = m_handles.Select(a_playerHandle => a_playerHandle.GetAccountID(m_social.m_providerID)).Distinct().ToArray();
            }

            m_callback = a_callback;
        }

        /// <summary>
        /// Static, so every instance of this class shares one queue; each request class declares
        /// its own.
        /// </summary>
        private static Queue<RequestQueue> m_requestQueue = new Queue<RequestQueue>();
        protected override Queue<RequestQueue> InternalQueue
        {
            get { return m_requestQueue; }
        }


        protected override bool IsComplete()
        {
            // Invalid IDs are ignored; a valid ID with no cached user, or whose user lacks a
            // playerHandle, means work remains.
            if (!m_data.IsNullOrEmpty())
            {
                foreach (string id in m_data)
                {
                    if (AccountUtility.IsValidAccountID(id))
                    {
                        KIWrapUser user;
                        if (!m_social.m_usersByAccountID.TryGetValue(KIWrapSocial.GetHashFromID(id), out user) || user.playerHandle == null)
                        {
                            return false;
                        }
                    }
                }
            }

            // A request built from non-empty handles is never reported complete here.
            return m_handles.IsNullOrEmpty();
        }

        protected override System.Collections.IEnumerator OnProcess()
        {
            m_complete = false;

            bool anon = m_social.m_internalSocial is Anon;

            List<string> userIDs = new List<string>(m_data.Length);
            foreach (string id in m_data)
            {
                KIWrapUser user;
                // Only IDs whose anonymity matches the provider are requested, so an anonymous
                // provider gets only anonymous IDs. IDs already in m_usersByAccountID are skipped
                // even if their user lacks a handle; LoadUsers_CB attaches handles afterwards.
                if (AccountUtility.IsValidAccountID(id) && anon == Anon.IsAnonymousUser(id) && !m_social.m_usersByAccountID.TryGetValue(KIWrapSocial.GetHashFromID(id), out user))
                {
                    userIDs.Add(id);
                }
            }

            // Called even with an empty list; the loop below keeps the coroutine alive until
            // OnComplete sets m_complete.
            m_social.m_internalSocial.LoadUsers(userIDs.ToArray(), LoadUsers_CB);

            while (!m_complete) yield return null;
        }

        protected override void OnComplete()
        {
            if (m_callback != null)
            {
                // Results are read back from the caches, in handle order when handles were given
                // and otherwise in account-ID order; entries still missing are left out, so the
                // array can be shorter than the request.
                List<IUserProfile> users = new List<IUserProfile>();

                if (!m_handles.IsNullOrEmpty())
                {
                    foreach (PlayerHandle handle in m_handles)
                    {
                        KIWrapUser user;
                        if (m_social.m_usersByHandleID.TryGetValue(KIWrapSocial.GetHashFromID(handle.id), out user))
                        {
                            users.Add(user);
                        }
                    }
                }
                else if (!m_data.IsNullOrEmpty())
                {
                    foreach (string id in m_data)
                    {
                        KIWrapUser user;
                        if (m_social.m_usersByAccountID.TryGetValue(KIWrapSocial.GetHashFromID(id), out user))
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


        private void LoadUsers_CB(IUserProfile[] a_users)
        {
            if (m_handles != null)
            {
                StoreUsers(a_users, m_handles);
            }
            else
            {
                // Only valid IDs still lacking a cached user with a handle need a lookup: of A
                // (cached with handle) and B (uncached), only B is sent.
                List<string> accountIDs = new List<string>(m_data.Length);
                foreach (string id in m_data)
                {
                    if (AccountUtility.IsValidAccountID(id))
                    {
                        KIWrapUser user;
                        if (!m_social.m_usersByAccountID.TryGetValue(KIWrapSocial.GetHashFromID(id), out user) || user.playerHandle == null)
                        {
                            accountIDs.Add(id);
                        }
                    }
                }
                
                PlayerHandle.LoadPlayerHandlesByAccountID(m_social.m_providerID, accountIDs.ToArray(), a_handles => StoreUsers(a_users, a_handles));
            }
        }

        /// <summary>
        /// Caches new profiles by hashed account ID without replacing existing entries, then picks
        /// a user for each handle: the one cached under its account ID, else the one under its
        /// handle ID, else the local user for a LocalPlayerHandle, else a new anonymous user built
        /// from the account ID.
        /// </summary>
        private void StoreUsers(IUserProfile[] a_users, PlayerHandle[] a_handles)
        {
            if (!a_users.IsNullOrEmpty())
            {
                foreach (IUserProfile profile in a_users)
                {
                    int hash = KIWrapSocial.GetHashFromID(profile.id);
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

            if (!a_handles.IsNullOrEmpty())
            {
                foreach (PlayerHandle handle in a_handles)
                {
                    KIWrapUser user;
                    string accountID = handle.GetAccountID(m_social.m_providerID);
                    // An invalid account ID skips the account-ID cache and falls back to the
                    // handle-ID cache.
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
                                user = new KIWrapUser( Anon.CreateAnonymousUser(accountID) );
                            }
                        }
                    }

                    user.UpdatePlayerHandle(handle);

                    // Indexes the chosen user by handle ID, replacing any earlier entry for that
                    // handle.
                    m_social.m_usersByHandleID[KIWrapSocial.GetHashFromID(handle.id)] = user;
                }
            }

            OnComplete();
        }

    }
}
