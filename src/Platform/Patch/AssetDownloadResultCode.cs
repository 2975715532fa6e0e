namespace Platform.Patch
{
  /// <summary>
  /// Only None is numbered explicitly. The rest count up from it, Unknown 1 through
  /// NotEnoughDiskSpace 11, so inserting a member renumbers every later code. None is 0, the value
  /// of an unassigned field, meaning no result yet.
  /// </summary>
  public enum AssetDownloadResultCode
  {
    /// <summary>
    /// Not initialized.
    /// </summary>
    None = 0,

    /// <summary>
    /// There was an unknown error while downloading the asset.  If this is returned, there is
    /// probably a bug in the download code, or something very wrong with the file path.
    /// </summary>
    Unknown,

    /// <summary>
    /// The download was explicitly cancelled.
    /// </summary>
    CancelRequest,

    /// <summary>
    /// An error was encountered storing an asset bundle in the cache.
    /// </summary>
    NullUnityObject,

    /// <summary>
    /// The checksum does not match what is expected.
    /// </summary>
    CrcMismatch,

    /// <summary>
    /// The download timed out.
    /// </summary>
    TimedOut,

    /// <summary>
    /// The low-priority queue is active, and a download timed out while it is waiting.
    /// </summary>
    LowPriorityTimeOut,

    /// <summary>
    /// The generic WWW error was caught, but is something other than one of these.
    /// </summary>
    WWWError,

    /// <summary>
    /// The WWW object had an error code associated with it.  When this result code is returned,
    /// look in the URL returned with the error code.
    /// </summary>
    DataError,

    /// <summary>
    /// Specific case of a DataError, but file was not found.
    /// </summary>
    FileNotFound,

    /// <summary>
    /// Was unable to cache the data.
    /// </summary>
    UnableToCacheBundle,

    /// <summary>
    /// Not enough disk space was available to store an asset bundle in the cache.
    /// </summary>
    NotEnoughDiskSpace,
  }
}
