/*
 * Opens the app store page through a static Java class, which is created on first use outside the
 * editor and reused afterwards. It also reads an Apple ID from application settings under a
 * prefixed key.
 */
using UnityEngine;

namespace Platform.Utility
{
    public class NativeStore
    {
        ///////////////////////////////
        //  Member                   //
        ///////////////////////////////
        private static AndroidJavaClass m_storeInterface = null;

        public static void Open(string a_bundleID, string a_appleId = null)
        {
            // In the editor the call returns before any Java bridge is created or used.
            if (Application.isEditor)
            {
                return;
            }

            if (m_storeInterface == null)
            {
                m_storeInterface = new AndroidJavaClass("com.SelnoDex.player.OS");
            }

            m_storeInterface.CallStatic("OpenAppStore", a_bundleID);
        }

        public static string GetAppleID()
        {
            return ApplicationSettings.Instance()[BaseSettings.Prefix + "." + BaseSettings.ITUNES_ID];
        }
    }
}
