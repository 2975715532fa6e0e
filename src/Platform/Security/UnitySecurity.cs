/*
 * The static constructor points Encryption's data path and log output at Unity, once.
 */
using UnityEngine;

namespace Platform.Security
{
    public class UnitySecurity
    {
        static UnitySecurity()
        {
            Encryption.PersistDataPath = OS.GetStableFilesDirectory(false);
			Encryption.Log = Debug.Log;
        }
    }
}
