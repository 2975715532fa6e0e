/// @file CoreManagers.cs
/// @brief Guarantees a reference to a manager interface can always be found.

using System;
using System.Collections;
using System.Reflection;

/// A class providing an interface for managers that will always be available.
public static class CoreManagers
{
	/// The AppsFlyer manager.
	public static IAppsFlyerManager AppsFlyerManager {
		get { return FindManager<IAppsFlyerManager>(); }
	}

	/// The catalog manager.
	public static ICatalogManager CatalogManager {
		get { return FindManager<ICatalogManager>(); }
	}

	/// The currency manager.
	public static ICurrencyManager CurrencyManager {
		get { return FindManager<ICurrencyManager>(); }
	}
	
	/// The customer support manager.
	public static ICustomerSupportManager CustomerSupportManager {
		get { return FindManager<ICustomerSupportManager>(); }
	}

	/// The friend manager.
	public static IFriendManager FriendManager {
		get { return FindManager<IFriendManager>(); }
	}

	/// The login manager.
	public static ILoginManager LoginManager {
		get { return FindManager<ILoginManager>(); }
	}

	/// The mailbox manager.
	public static IMailboxManager MailboxManager {
		get { return FindManager<IMailboxManager>(); }
	}
	
	/// The Marketing manager.
	public static IMarketingManager MarketingManager {
		get { return FindManager<IMarketingManager>(); }
	}

	/// The persist manager.
	public static IPersistManager PersistManager {
		get { return FindManager<IPersistManager>(); }
	}

	/// The iOS push notification manager.
	public static IPushNotificationManager PushNotificationManager {
		get { return FindManager<IPushNotificationManager>(); }
	}

    /// The Tapjoy manager.
	public static ITapjoyManager TapjoyManager
	{
        get { return FindManager<ITapjoyManager>(); }
	}

    /// The user manager.
	public static IUserManager UserManager {
		get { return FindManager<IUserManager>(); }
	}

        /// <summary>
        /// Caches results by interface name, including null for a manager that was not found, so
        /// each interface is searched only once.
        /// </summary>
        private static Hashtable	m_managers = new Hashtable();

	private static Type FindInterface(string a_interface) {
		if (string.IsNullOrEmpty(a_interface)) return null;

		// Search all assemblies for a match.
		foreach (Assembly assembly in TypeExtension.GetAssemblies()) {
			// Only assemblies whose names start with "Assembly-" are searched, so managers built
			// into other assemblies are never found.
			if (!assembly.FullName.StartsWith("Assembly-")) continue;	// Assumes all the platform code is building into Assembly-CSharp.

			foreach (Type type in TypeExtension.GetTypes(assembly)) {
				if (null == type.GetInterface(a_interface)) continue;

				// Return the "main" type.
				return type.FindDerivedType();
			}
		}

		return null;
	}

	private static T FindManager<T>() where T : class {
		string name = typeof(T).Name;

		// Look for the item in our cache.
		if (m_managers.ContainsKey(name)) return m_managers[name] as T;
		
		// Stored before the search so a failure leaves a cached null, and later calls return null
		// without searching again.
		m_managers[name] = null;
		
		// Find the platform implementation.
		Type manager = FindInterface(name);
		if (null != manager) {
			BindingFlags flags = BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy;
		
			// This is a classic case of reflecting to remove a dependency between assemblies.
			PropertyInfo shuttingDown = manager.GetProperty("ShuttingDown", flags);
			// While the manager is shutting down, null is returned; the cached null means later
			// calls also get null after shutdown ends.
			if (null != shuttingDown && (bool)shuttingDown.GetValue(null, null)) return null;

			// Pick up the instance from a static method.
			PropertyInfo instanceProp = manager.GetProperty("Instance", flags);
			// A static Instance property is tried before a static Instance method; the result is
			// cached either way, even when the cast to T fails.
			if (null != instanceProp) {
				T mgrInstance = instanceProp.GetValue(null, null) as T;
				m_managers[name] = mgrInstance;
				return mgrInstance;
			}

			MethodInfo instanceMethod = manager.GetMethod("Instance", flags);
			if (null != instanceMethod) {
				T mgrInstance = instanceMethod.Invoke(null, null) as T;
				m_managers[name] = mgrInstance;
				return mgrInstance;
			}
		}

		return null;
	}
}
