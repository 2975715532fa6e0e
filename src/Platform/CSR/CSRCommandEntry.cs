using UnityEngine;
using System.Runtime.CompilerServices;
using Platform.Logging;
using Platform.Utility;

namespace Platform.CSR
{
    /// <summary>
    /// Simple MonoBehaviour component to hold CSR Command Info
    /// </summary>
    public class CSRCommandEntry : MonoBehaviour
    {
        /// <summary>
        /// Holds one command's name, info and Command on a GameObject. Nothing in this file fills
        /// these fields.
        /// </summary>
        public string               Name;
        public string               Info;
        public CSRCommandProcessor.Command  Command;
    }
}
