/*
 * Serializable request holding one avatar string in a public field.
 */
namespace Core.Common {
	using System;

	[Serializable]
	public class CSRAddRemovePremiumAvatarRequest
	{
		public string m_avatar;
	}
}
