// Stands in for the Fiksu marketing SDK: it keeps the client id it is given and logs the registration and
// purchase events it is sent, which go nowhere, since there is no marketing service here.
using UnityEngine;

public class Fiksu : MonoBehaviour
{
	public enum FiksuRegistrationEvent
	{
		EVENT1,
		EVENT2,
		EVENT3
	}

	public enum FiksuPurchaseEvent
	{
		EVENT1,
		EVENT2,
		EVENT3,
		EVENT4,
		EVENT5
	}

	private static string sm_clientId = string.Empty;

	/// <summary>
	/// The id set by SetClientID; empty until one is set.
	/// </summary>
	public static string GetClientID()
	{
		return sm_clientId;
	}

	public static void SetClientID(string a_clientId)
	{
		sm_clientId = a_clientId ?? string.Empty;
	}

	public static void UploadRegistration(FiksuRegistrationEvent a_event)
	{
		Debug.Log(string.Format("[Fiksu] registration {0} client={1}", a_event, sm_clientId));
	}

	public static void UploadPurchase(FiksuPurchaseEvent a_event, float a_price, string a_currencyCode)
	{
		Debug.Log(string.Format("[Fiksu] purchase {0} {1} {2} client={3}", a_event, a_price, a_currencyCode, sm_clientId));
	}
}
