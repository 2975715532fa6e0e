using Platform;
using Platform.Logging;

namespace Platform.CSR
{
  // static class encapsulating subsystem name
  public static class CSR
  {
    /// <summary>
    /// Shared constant, so every use of the subsystem name reads the same string.
    /// </summary>
    public const string SUBSYSTEM = "CSR";
  }
}
