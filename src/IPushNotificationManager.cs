/// <summary>
/// The push notification manager as CoreManagers finds it.
/// </summary>
public interface IPushNotificationManager
{
}
