/// <summary>
/// The kind of stall check a StallDetection makes. No file names a kind yet, so a StallDetection
/// holds the default (0).
/// </summary>
public enum StallDetectionType
{
}
