/*
 * A parameter type with no members beyond its empty constructor.
 */
using UnityEngine;

namespace Platform.Login
{
	public class SocialImageLoadParams
	{
		public SocialImageLoadParams ()
		{
		}
	}
}
