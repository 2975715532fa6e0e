using System;
using System.Collections;
using Logger = Platform.Logging.Logger;

public partial class OBMELIO
{
	/// <summary>
	/// Runs CheckClientVersionCR on its own.
	/// </summary>
	public static void CheckClientVersion(bool a_raiseClientEvent, bool a_raiseDataEvent, Action a_onClientOutOfDate, Action a_onDataOutOfDate)
	{
		Runnable.Run(CheckClientVersionCR(a_raiseClientEvent, a_raiseDataEvent, a_onClientOutOfDate, a_onDataOutOfDate), "CheckClientVersion");
	}

	/// <summary>
	/// Reads the published "version/release" (ClientVersion.txt under the ClientVersionURL setting)
	/// and compares it with this client's: another version means the client is out of date,
	/// another release that the data is. Each case calls its callback and, if asked, raises its
	/// event. Nothing is reported when no URL is set or the file cannot be read.
	/// </summary>
	public static IEnumerator CheckClientVersionCR(bool a_raiseClientEvent, bool a_raiseDataEvent, Action a_onClientOutOfDate, Action a_onDataOutOfDate)
	{
		string url = ClientConfig.Instance().Get<string>(AssetFactory.CLIENT_VERSION_URL_KEY, null);
		if (string.IsNullOrEmpty(url))
		{
			yield break;
		}
		Request request = RequestContents(url + AssetFactory.CLIENT_VERSION);
		while (!request.isDone)
		{
			yield return null;
		}
		if (request.Status != Status.Success)
		{
			Logger.LogWarning(SUBSYSTEM, "Could not read the published client version: " + request.Status);
			yield break;
		}
		AssetFactory.ClientVersion published = AssetFactory.ClientVersion.FromText(request.text.Trim());
		AssetFactory.ClientVersion local = AssetFactory.ClientVersion.ConfigVersion.LocalVersion;
		if (published.Version != local.Version)
		{
			Logger.LogWarning(SUBSYSTEM, "Client " + local + " is out of date; published is " + published);
			if (a_raiseClientEvent)
			{
				Raise(ClientOutOfDateEvent);
			}
			if (a_onClientOutOfDate != null)
			{
				a_onClientOutOfDate();
			}
		}
		else if (!published.IsReleaseEmpty && published.Release != local.Release)
		{
			Logger.LogWarning(SUBSYSTEM, "Data " + local + " is out of date; published is " + published);
			if (a_raiseDataEvent)
			{
				Raise(DataOutOfDateEvent);
			}
			if (a_onDataOutOfDate != null)
			{
				a_onDataOutOfDate();
			}
		}
	}
}
