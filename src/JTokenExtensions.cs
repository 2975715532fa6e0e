using Newtonsoft.Json.Linq;

/// <summary>
/// Reads a JSON token as a value of another type (Convert&lt;JToken, int&gt;(), Convert&lt;int&gt;());
/// a null token gives the type's default.
/// </summary>
public static class JTokenExtensions
{
	public static U Convert<T, U>(this T a_token) where T : JToken
	{
		return a_token == null ? default(U) : a_token.ToObject<U>();
	}

	public static U Convert<U>(this JToken a_token)
	{
		return a_token.Convert<JToken, U>();
	}
}
