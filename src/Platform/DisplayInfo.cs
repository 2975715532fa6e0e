namespace Platform
{
	/// <summary>
	/// One piece of display data that a requirement or result adds to a list for its description;
	/// the kinds derive from this (MadlibDisplayInfo fills a madlib argument).
	/// </summary>
	public class DisplayInfo
	{
	}
}
