/// <summary>
/// String hashes the game keys its IDs by.
/// </summary>
public static class HashAlgorithms
{
	/// <summary>
	/// Bernstein's hash: h = h * 33 + c over the UTF-16 chars, from 5381; 0 for null.
	/// </summary>
	public static uint DJBHash(string a_text)
	{
		if (a_text == null)
		{
			return 0;
		}
		uint hash = 5381;
		foreach (char c in a_text)
		{
			hash = unchecked((hash << 5) + hash + c);
		}
		return hash;
	}

	public static uint MakeStringID(string a_text)
	{
		return DJBHash(a_text);
	}
}
