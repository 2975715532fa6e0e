namespace Platform.Logging
{
  // enum detailing the different logging levels. Note that these are not flags, you cannot 
  // OR them logically 
  public enum LogLevel : byte
  {
    // Catchall level for all logging
    All         = 0,
    // Super low level logging for traces
    Trace       = 20,
    // Debug messages of high importance
    DebugHigh   = 40,
    // Debug messages of medium importance
    DebugMed    = 60,
    // Debug messages of low importance
    DebugLow    = 80,
    // Informational messages
    Status      = 100,
    // Warning messages that aren't really errors (path can be recovered from)
    Warning     = 120,
    // Normal error conditions (path cannot be recovered)
    Error       = 140,
    // Critical errors that can't necessarily be recovered
    Critical    = 160,
    // Critical errors that can't be recovered (application will terminate without recovery)
    Abort       = 180,
    // No logging
    None        = 255
  }
}
