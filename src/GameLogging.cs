using Platform.Logging;

/// <summary>
/// The game's trace log, such as the state machines' transitions. It logs at debug level, so
/// the messages show only in builds with VERBOSE_LOGGING.
/// </summary>
public static class GameLogging
{
    public static void Log(string a_subsystem, object a_message)
    {
        Logger.LogDebugLow(a_subsystem, a_message);
    }
}
