using System;

/// <summary>
/// A notification as KIClientPN hands it to OnHandleNotification.
/// </summary>
public class PushNotificationArgs : EventArgs
{
	public PushNotificationArgs(int a_id, string a_title, string a_text, DateTime a_fireTime)
	{
		ID = a_id;
		Title = a_title;
		Text = a_text;
		FireTime = a_fireTime;
	}

	public int ID { get; private set; }
	public string Title { get; private set; }
	public string Text { get; private set; }

	/// <summary>
	/// When the notification comes due, in UTC.
	/// </summary>
	public DateTime FireTime { get; private set; }

	public override string ToString()
	{
		return string.Format("[{0}] {1}: {2}", ID, Title, Text);
	}
}
