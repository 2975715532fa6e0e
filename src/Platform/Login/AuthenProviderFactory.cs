namespace Platform.Login
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Reflection;

	/// <summary>
	/// Authentication Provider Factory
	/// </summary>
	public class AuthenProviderFactory : Singleton<AuthenProviderFactory>
	{
		/// <summary>
		/// Gets the creator for a social provider.
		/// </summary>
		/// <returns>The creator, or null if none is registered.</returns>
		/// <param name="a_socialProvider">Social provider.</param>
		public ISocialCreator GetCreator(AuthenProvider a_socialProvider)
		{
			// Returns null when no creator for this provider passed the version and device filters
			// at startup.
			ISocialCreator creator = null;
			m_creatorMap.TryGetValue(a_socialProvider, out creator);
			return creator;
		}

		public bool IsValid(AuthenProvider a_socialProvider)
		{
			return m_creatorMap.ContainsKey(a_socialProvider);
		}

		private Dictionary<AuthenProvider, ISocialCreator> m_creatorMap = new Dictionary<AuthenProvider, ISocialCreator>();

		/// <summary>
		/// One slot per enum value, from zero up to the highest defined value.
		/// </summary>
		public static readonly int NUM_AUTHENTICATORS = Enum_Extension.Max<AuthenProvider>() + 1;

		/// <summary>
		/// Sets the auth version. This version allows us to filter our 
		/// classes that date back to prior version. For example we might be
		/// in V9 now, but have old authenticators laying around from V7 or V8.
		/// </summary>
		/// <value>The auth version.</value>
		public static string AuthVersion
		{
			// Set-once: a second non-empty assignment throws, though null or empty may be assigned
			// again.
			set
			{
				if (string.IsNullOrEmpty(m_authVersion) == false)
				{
					throw new System.InvalidOperationException("AuthVersion already set!");
				}

				m_authVersion = value;
			}
			// Throws until set, so the factory must not be created before AuthVersion is assigned.
			get
			{
				if (string.IsNullOrEmpty(m_authVersion))
				{
					throw new System.InvalidOperationException("AuthVersion not set!");
				}

				return m_authVersion;
			}
		}
		private static string m_authVersion;


		private void OnCreateInstance()
		{
			System.Reflection.Assembly[] assemblies = System.AppDomain.CurrentDomain.GetCachedAssemblies();
			foreach (var assembly in assemblies)
			{
				// Only assemblies whose names start with "Assembly-" are scanned, skipping system
				// and engine assemblies.
				if (assembly.FullName.StartsWith("Assembly-") == false)
				{
					continue;
				}

				System.Type[] types = assembly.GetCachedTypes();
				foreach(var t in types)
				{
					if (t.GetInterface("ISocialCreator") == null)
					{
						continue;
					}

					// Matches by substring of the full type name, so the version string must
					// appear in the namespace or class name of current creators.
					if (t.FullName.Contains(AuthVersion) == false)
					{ // for now, exclude the old authenticators
						continue;
					}

					PropertyInfo availableProp = t.GetProperty("IsAvailableForDevice", 
															   BindingFlags.Public | 
															   BindingFlags.Static | 
															   BindingFlags.FlattenHierarchy);

					// A creator without a static IsAvailableForDevice property is treated as
					// available.
					if (availableProp != null)
					{
						bool isDeviceAvailable = (bool)availableProp.GetValue(null, null);
						if (isDeviceAvailable == false)
						{
							continue;
						}
					}
						
					// Needs a public parameterless constructor or this throws.
					ISocialCreator provider = Activator.CreateInstance(t) as ISocialCreator;
					if (provider != null)
					{
						// Two creators with the same ProviderID: the one scanned later replaces
						// the earlier.
						m_creatorMap[provider.ProviderID] = provider;
					}
				}
			}
		}
	}
}
