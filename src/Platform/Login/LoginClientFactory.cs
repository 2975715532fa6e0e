/*
 * Lazily finds the login client by reflection and caches it, preferring the AuthV2 type over
 * AuthV1 and reading that type's public static Instance member.
 */
using System;
using System.Reflection;

namespace Platform.Login
{
	public class LoginClientFactory
	{
		private static ILoginClient m_client = null;

		public LoginClientFactory()
		{
		}

		public static ILoginClient LoginClient
		{
			get
			{
				if (m_client == null)
				{
					// Without an assembly-qualified name, Type.GetType searches only the calling
					// assembly and mscorlib.
					Type type = Type.GetType("Platform.Login.AuthV2.LoginClient");
					if (type == null)
					{
						type = Type.GetType("Platform.Login.AuthV1.LoginClient");

						if (type == null)
						{
							throw new NullReferenceException("LoginClient not found");
						}
					}

					BindingFlags flags = BindingFlags.Default
						| BindingFlags.FlattenHierarchy
							| BindingFlags.Static
								| BindingFlags.Public;

					MemberInfo[] members = type.GetMember("Instance", flags);
					// Only the first matching member is used; a value that is not an ILoginClient
					// leaves m_client null and falls through to the throw below.
					if (!members.IsNullOrEmpty())
					{
						MemberInfo member = members[0];

						switch (member.MemberType)
						{
						case MemberTypes.Property:
							PropertyInfo propInfo = member as PropertyInfo;
							m_client = propInfo.GetValue(null, null) as ILoginClient;
							break;

						case MemberTypes.Method:
							MethodInfo methodInfo = member as MethodInfo;
							m_client = methodInfo.Invoke(null, null) as ILoginClient;
							break;

						case MemberTypes.Field:
							FieldInfo fieldInfo = member as FieldInfo;
							m_client = fieldInfo.GetValue(null) as ILoginClient;
							break;
						}
					}

					// Failure is not cached, so the next access repeats the whole lookup.
					if (m_client == null)
					{
						throw new NullReferenceException("LoginClient.Instance not found");
					}
				}

				return m_client;
			}
		}
	}
}
