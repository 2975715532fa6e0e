/*
 * Holds the outcome of a login: the result for each authentication provider, the overall result,
 * two identifiers and whether data is still pending.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Platform.Login
{
	public class LoginDetails
	{
		[Obsolete("Jan. 03, 2016: Use Providers instead.")]
		public AuthenProvider Provider
		{
			// With several providers, this returns whichever key the dictionary enumerates first.
			get { return Providers.Keys.First(); }
		}

		public ReadOnlyDictionary<AuthenProvider, LoginResult> Providers { get; private set; }

		public bool PendingData { get; private set; }

		public LoginResult Result { get; private set; }

		public string CID { get; private set; }

		public string PID { get; private set; }

		public LoginDetails(Dictionary<AuthenProvider, LoginResult> a_providers, LoginResult a_result, string a_cid,
		                    string a_pid, bool a_pendingData)
		{
			// Rejecting null or empty input keeps Provider's First call from failing.
			if (a_providers.IsNullOrEmpty())
			{
				throw new ArgumentNullException("a_providers");
			}

			Providers = a_providers.AsReadOnly();
			PendingData = a_pendingData;
			Result = a_result;
			CID = a_cid;
			PID = a_pid;
		}
	}
}
