/*
 * Keeps GetWebName as an obsolete alias that returns the provider's GetDescription text.
 */
using Platform;
using Platform.Login;
using System;

public static class AuthenExtensions 
{
	#region Public Methods
	[Obsolete("Jun. 01, 2016: Use Enum_Extension.GetDescription instead")]
	public static string GetWebName(this AuthenProvider a_eProvider)   {
		return a_eProvider.GetDescription();
	}

	#endregion
}
