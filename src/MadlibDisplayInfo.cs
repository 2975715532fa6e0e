/// <summary>
/// Display data that fills one argument of a localized description, e.g. VALUE = "5".
/// </summary>
public class MadlibDisplayInfo : Platform.DisplayInfo
{
	private readonly string m_token;
	private readonly string m_value;

	public MadlibDisplayInfo(string a_token, string a_value)
	{
		m_token = a_token;
		m_value = a_value;
	}

	public void AddToBlock(ref L10N.MadlibBlock a_block)
	{
		a_block.AddArg<string>(m_token, m_value);
	}
}
