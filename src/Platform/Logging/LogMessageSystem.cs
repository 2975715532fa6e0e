namespace Platform.Logging
{
	/// <summary>
	/// Subsystem names that log lines are filed under.
	/// </summary>
	public static class LogMessageSystem
	{
		public const string Catalog = "Catalog";
	}
}
