/*
 * Abstract base for console views that receive log messages and expose an OnClose callback.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Platform.CSR {
	public abstract class CSRGui : MonoBehaviour {

		public delegate void OnCSRMenuClose();
		public OnCSRMenuClose OnClose;

		public abstract void OnNewMessage(string a_msg);
		public abstract void PopulateCSRLogs(IEnumerable<string> a_msgs);
	}
}
