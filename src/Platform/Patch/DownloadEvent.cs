using System;

namespace Platform.Patch
{
  /// <summary>
  /// Enum of addressable events that can be part of a download.
  /// </summary>
  public enum DownloadEvent
  {
    /// <summary>
    /// No event.
    /// </summary>
    None = 0,

    /// <summary>
    /// Downloads have been queued and are starting.
    /// </summary>
    Started = 1,

    /// <summary>
    /// An error has occurred.
    /// </summary>
    Error = 2,

    /// <summary>
    /// Downloads are proceeding.
    /// </summary>
    Progress = 3,

    /// <summary>
    /// Downloads have completed.
    /// </summary>
    Exiting = 4
  }
}
