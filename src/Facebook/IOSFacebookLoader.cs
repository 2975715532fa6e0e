/*
 * Hands the compiled loader the iOS Facebook implementation obtained from FBComponentFactory.
 */
using static FB;
using UnityEngine;

namespace Facebook
{
	public class IOSFacebookLoader : CompiledFacebookLoader
	{
		override protected IFacebook fb
		{
			get
			{
				return FBComponentFactory.GetComponent<IOSFacebook>();
			}
		}
	}
}
