/*
 * Marker attributes placed on AuthenProvider enum fields, plus extension methods that read them
 * back through GetAttribute on an enum value. GetAuthPriority returns UnknownProvider when a
 * provider has no AuthPriorityAttribute. HasAutoSignIn and IsConcreteAuthenticator are true only
 * when the matching marker is present.
 */
using System;
using UnityEngine.SocialPlatforms;

namespace Platform.Login
{
	[AttributeUsage(AttributeTargets.Field)]
	public class AuthPriorityAttribute : Attribute
	{
		public ProviderKind Priority { get; private set; }

		public AuthPriorityAttribute(ProviderKind a_priority)
		{
			Priority = a_priority;
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class AutoSignInAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class ConcreteAuthenticatorAttribute : Attribute
	{
	}

	public static class AuthenProvider_Extension
	{
		public static ProviderKind GetAuthPriority(this AuthenProvider a_providerID)
		{
			AuthPriorityAttribute attribute = a_providerID.GetAttribute<AuthPriorityAttribute>();
			if (attribute != null)
			{
				return attribute.Priority;
			}

			return ProviderKind.UnknownProvider;
		}

		public static bool HasAutoSignIn(this AuthenProvider a_providerID)
		{
			return a_providerID.GetAttribute<AutoSignInAttribute>() != null;
		}

		public static bool IsConcreteAuthenticator(this AuthenProvider a_providerID)
		{
			return a_providerID.GetAttribute<ConcreteAuthenticatorAttribute>() != null;
		}
	}
}
