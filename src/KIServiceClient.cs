using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Platform.Logging;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Reflection;
using UnityEngine;
using Logger = Platform.Logging.Logger;

/// <summary>
/// Static entry point for form-encoded service requests and for JSON conversion with one shared set
/// of serializer settings.
/// </summary>
public static class KIServiceClient
{
	public static string ToJson(object a_obj)
	{
		return JsonConvert.SerializeObject(a_obj, Formatting.None, m_serializerSettings);
	}

	/// <summary>
	/// Auto writes a type name only where the runtime type differs from the declared type, and the
	/// binder resolves those names on read. This single instance, and the binder's cache, is shared
	/// by every call.
	/// </summary>
	private static JsonSerializerSettings m_serializerSettings = new JsonSerializerSettings {
		TypeNameHandling = TypeNameHandling.Auto,
		Binder = new JsonTypeAbstractorClient()
	};

	public static object FromJson(string a_jsonText, Type a_type)
	{
		return JsonConvert.DeserializeObject(a_jsonText, a_type, m_serializerSettings);
	}

	public static T FromJson<T>(string a_jsonText)
	{
		return JsonConvert.DeserializeObject<T>(a_jsonText, m_serializerSettings);
	}

	private const string SUBSYSTEM = "ServiceClient";

	/// <summary>
	/// Parsed reply envelope: a numeric status, a message, and the "result" payload kept as a
	/// string until Json() or Get&lt;T&gt;() decodes it.
	/// </summary>
	public class ServiceResponse
	{
		public ServiceResponse() {}
		
		public int StatusCode { get; private set; }
		public string StatusMessage { get; private set; }
		/// <summary>
		/// Data stays null when the reply has no "result" field.
		/// </summary>
		public string Data { get; private set; }
		
		/// <summary>
		/// Gets the JSON DOM response message from the server. If the server encountered
		/// a problem completing your request, that information will be in the response.
		/// </summary>
		/// <returns>A JSON object if the server's response could be decoded or null if there were any problems.</returns>
		public JObject Json()
		{
			if (string.IsNullOrEmpty(Data))
			{
				return null;
			}
			try
			{
				return JObject.Parse(Data);
			}
			catch (Exception ex)
			{
				Logger.LogError(SUBSYSTEM, ex.ToString());
				return null;
			}
		}
		
		/// <summary>
		/// Converts the data from the service response into a particular object.
		/// The service will encode the type of the returned object allowing automatic
		/// coercion into a type that the use expects.  If the types do not match,
		/// default(T) will be returned to the user.
		/// </summary>
		/// <typeparam name="T">The type you expect ot be returned. The object is source of truth.</typeparam>
		/// <returns>The object sent from the server or default(T)</returns>
		public T Get<T>()
		{
			if (string.IsNullOrEmpty(Data))
			{
				return default(T);
			}
			try
			{
				return KIServiceClient.FromJson<T>(Data);
			}
			catch (Exception ex)
			{
				Logger.LogError(SUBSYSTEM, "Json.Net threw an exception while trying to decode the type " + typeof(T).Name);
				Logger.LogError(SUBSYSTEM, ex.ToString());
			}
			return default(T);
		}

		public static ServiceResponse TryParse(JObject a_json)
		{
			// status and statusMessage are both required; without either, the reply is not treated
			// as a service envelope.
			if (	null == a_json
				|| 	null == a_json["status"]
				||	null == a_json["statusMessage"]	)
			{
				return null;
			}
			ServiceResponse retVal = new ServiceResponse();
			retVal.StatusCode = a_json.Value<int>("status");
			retVal.StatusMessage = a_json.Value<string>("statusMessage");
			if (null != a_json["result"])
			{
				retVal.Data = a_json.Value<string>("result");
			}
			return retVal;
		}
	}

	/// <summary>
	/// Follows one request through a coroutine and re-issues it once with a token if the server
	/// asks for one.
	/// </summary>
	public class ServiceRequest
	{
		private string m_url;
		private Dictionary<string, object> m_params;
		private bool m_internal;

		public ServiceRequest(OBMELIO.Request a_req, string a_relativeServiceURL, Dictionary<string, object> a_formDict, bool a_internal)
		{
			m_url = a_relativeServiceURL;
			m_params = a_formDict;
			m_internal = a_internal;
			// The coroutine starts at construction; callers poll isDone or use the callback
			// overloads.
			Runnable.Run(ReadyCheck(a_req), "ServiceRequestReadyCheck");
		}

		public bool isDone { get; private set; }
		public ServiceResponse Response { get; private set; }
		
		/// <summary>
		/// Converts the data from the service response into a particular object.
		/// The service will encode the type of the returned object allowing automatic
		/// coercion into a type that the use expects.  If the types do not match,
		/// default(T) will be returned to the user.
		/// </summary>
		/// <typeparam name="T">The type you expect ot be returned. The object is source of truth.</typeparam>
		/// <returns>The object sent from the server or default(T)</returns>
		public T Get<T>()
		{
			var response = Response;
			if (null == response)
			{
				return default(T);
			}
			return response.Get<T>();
		}

		private IEnumerator ReadyCheck(OBMELIO.Request a_req)
		{
			bool tokenSent = false;

			// Each pass handles one issued request. a_req is cleared after each pass, so the loop
			// ends unless a token retry sets a new request.
			while (null != a_req)
			{
				while (!a_req.isDone)
				{
	    				yield return null;
				}

				ServiceResponse resp = DecodeResponse(a_req);
				a_req = null;
				if (null == resp)
				{
					break;
				}
				else if (KIServiceClient.WebResponseCodes.TOKEN_REQUIRED == resp.StatusCode)
				{
					// Only one token retry is made. A second TOKEN_REQUIRED leaves Response null
					// and ends the loop.
					if (!tokenSent)
					{
						tokenSent = true;
						a_req = BuildBaseRequest(m_url, m_params, true, m_internal);
					}
				}
				else
				{
					// OUT_OF_DATE replies also end up here, because DecodeResponse passes them
					// through.
					Response = resp;
				}
			}
			// Set on every exit path, so a finished request with a null Response means failure.
			isDone = true;
		}
		/// <summary>
		/// Returns null for unparseable replies and for any status other than OK, OUT_OF_DATE or
		/// TOKEN_REQUIRED. Those two are passed through so the caller can react to them.
		/// </summary>
		private ServiceResponse DecodeResponse(OBMELIO.Request a_req)
		{
			ServiceResponse resp = ServiceResponse.TryParse(a_req.json);
			if (null == resp)
			{
				string appendMsg = string.Empty;
				if (null != a_req.json)
				{
					string msg = a_req.json.Value<string>("statusMessage");
					if (!string.IsNullOrEmpty(msg))
					{
						appendMsg = " (" + msg + ") ";
					}
				}
				Logger.LogError(SUBSYSTEM, "Web request failed with error code " + a_req.Status + appendMsg);
				return null;
			}
			if (KIServiceClient.WebResponseCodes.OUT_OF_DATE == resp.StatusCode)
			{
				Logger.LogStatus(SUBSYSTEM, "The server is unable to respond using the requested version.");
				return resp;
			}
			if (KIServiceClient.WebResponseCodes.TOKEN_REQUIRED == resp.StatusCode)
			{
				Logger.LogStatus(SUBSYSTEM, "A token has been requested by the server. The request must be re-issued for " + m_url);
				return resp;
			}
			if (KIServiceClient.WebResponseCodes.OK != resp.StatusCode)
			{
				Logger.LogError(SUBSYSTEM, "Service returned the error code " + resp.StatusCode + " (" + resp.StatusMessage + ")");
				return null;
			}
			return resp;
		}
	}

	/// <summary>
	/// Returns null when the request cannot be built: an empty URL, an uninitialised config, or an
	/// invalid absolute URL.
	/// </summary>
	public static ServiceRequest Request(string a_relativeServiceURL, Dictionary<string, object> a_formDict)
	{
		OBMELIO.Request req = BuildBaseRequest(a_relativeServiceURL, a_formDict, false, false);
		if (null == req)
		{
			return null;
		}
		return new ServiceRequest(req, a_relativeServiceURL, a_formDict, false);
	}

	/// <summary>
	/// Returns false only when the request could not be built. Otherwise a_onDone is called later,
	/// with a null response on failure.
	/// </summary>
	public static bool Request(string a_relativeServiceURL, Dictionary<string, object> a_formDict, Action<ServiceResponse> a_onDone)
	{
		ServiceRequest req = Request(a_relativeServiceURL, a_formDict);
		if (null == req)
		{
			return false;
		}
		Runnable.Run(RequestCheck(req, a_onDone), "ServiceRequestCheck");
		return true;
	}

	/// <summary>
	/// Internal requests use the "internal" path and, when it is configured, the ServiceCSR base.
	/// </summary>
	public static ServiceRequest RequestInternal(string a_relativeServiceURL, Dictionary<string, object> a_formDict)
	{
		OBMELIO.Request req = BuildBaseRequest(a_relativeServiceURL, a_formDict, false, true);
		if (null == req)
		{
			return null;
		}
		return new ServiceRequest(req, a_relativeServiceURL, a_formDict, true);
	}

	public static bool RequestInternal(string a_relativeServiceURL, Dictionary<string, object> a_formDict, Action<ServiceResponse> a_onDone)
	{
		ServiceRequest req = RequestInternal(a_relativeServiceURL, a_formDict);
		if (null == req)
		{
			return false;
		}
		Runnable.Run(RequestCheck(req, a_onDone), "ServiceRequestInternalCheck");
		return true;
	}

	/// <summary>
	/// Returns the URL encoding of the web service.  It will concatinate service specific
	/// information with the provided parameters.  It will not assume a backward compatible
	/// version (you'll probably want that) and will not call the method in any way, just
	/// an encodes the URL.  It will assume the "Rest" style interface: /service/version/resource
	/// </summary>
	/// <param name="a_service">Root service URI (ie, "admin"). Required.</param>
	/// <param name="a_resource">Service resource to be obtained (not provided or empty will fetch meta-data).</param>
	/// <param name="a_version">If you wish ot query a specific version (ie, "v5") - leave null to
	///  always get "current" version.</param>
	/// <returns>The assembled URI string or null if the service is unable to assemble one.</returns>
	public static string GetServiceURL(string a_service, string a_resource, string a_version = null)
	{
		// ("admin", "users", "v5") gives "admin/v5/users". A null or empty version or resource is
		// skipped.
		if (string.IsNullOrEmpty(a_service))
		{
			Logger.LogError(SUBSYSTEM, "A service name is required");
			return null;
		}
		string retVal = a_service;
		retVal = Append(retVal, a_version);
		retVal = Append(retVal, a_resource);
		return retVal;
	}

	public static string GetServiceBaseURL(bool a_internal = false)
	{
		ClientConfig cc = ClientConfig.Instance();
		if (!cc.IsInitialized)
		{
			Logger.LogError(SUBSYSTEM, "ClientConfig must be initialized before you can issue a service request");
			return null;
		}

		string url = cc.Get<string>("ServiceURL", null);
		string csr = cc.Get<string>("ServiceCSR", null);
		string name = cc.Get<string>("ServiceName", null);
		string vers = cc.Get<string>("ServiceVersion", null);

		// With base "b", name "svc" and version "v2": "b/svc/v2". An internal request with no CSR
		// gives "b/internal/svc/v2".
		string retVal = url;
		if (a_internal)
		{
			if (!string.IsNullOrEmpty(csr))
			{
				retVal = csr;
			}
			retVal = Append(retVal, "internal");
		}
		retVal = Append(retVal, name);
		if (!string.IsNullOrEmpty(vers))
		{
			retVal = Append(retVal, vers);
		}
		return retVal;
	}

	public static class WebResponseCodes
	{
		public const int OK = 0;
		public const int ERROR = 1;
		public const int EXCEPTION = 2;
		public const int AUTH_FAILED = 3;
		public const int SERVICE_UNLOADED = 4;
		public const int NO_HOST = 5;
		public const int MISSING_SERVICE_NAME = 6;
		public const int INVALID_SERVICE = 7;
		public const int OUT_OF_DATE = 8;
		/// <summary>
		/// TOKEN_REQUIRED does not follow on from the other codes.
		/// </summary>
		public const int TOKEN_REQUIRED = 25;
	}

	private static OBMELIO.Request BuildBaseRequest(string a_relativeServiceURL, Dictionary<string, object> a_formDict, bool a_bUseToken, bool a_internal)
	{
		if (string.IsNullOrEmpty(a_relativeServiceURL))
		{
			Logger.LogError(SUBSYSTEM, "Invalid service URL \"" + a_relativeServiceURL + "\"");
			return null;
		}

		ClientConfig cc = ClientConfig.Instance();
		if (!cc.IsInitialized)
		{
			Logger.LogError(SUBSYSTEM, "ClientConfig must be initialized before you can issue a service request");
			return null;
		}


		string serviceURL = GetServiceBaseURL(a_internal);
		if (string.IsNullOrEmpty(serviceURL))
		{
			Logger.LogError(SUBSYSTEM, "ServiceURL it not defined in the ClientConfig.xml");
			return null;
		}
		
		serviceURL = Append(serviceURL, a_relativeServiceURL);
		
		Uri uri;
		if (!Uri.TryCreate(serviceURL, UriKind.Absolute, out uri))
		{
			Logger.LogError(SUBSYSTEM, "ServiceURL \"" + serviceURL + "\" does not appear to be valid");
			return null;
		}
		// Continue with the normalised form that Uri produced, not the concatenated string.
		serviceURL = uri.ToString();
		
		WWWForm form = Encode(a_formDict);
		// Contact and profile IDs are sent only once a contact ID exists. AppID and AppVersion are
		// always sent.
		if (!string.IsNullOrEmpty(LoginIDs.CID))
		{
			form.AddField("ContactID", LoginIDs.CID);
			form.AddField("ProfileID", LoginIDs.PID);
		}
		form.AddField("AppID", cc.Get<string>("AppID", null));
		form.AddField("AppVersion", cc.Get<string>("AppVersion", null));
		if (a_bUseToken)
		{
			return OBMELIO.RequestContentsWithTransaction(
				serviceURL, 
				LoginIDs.CID, 
				form);
		}
		return OBMELIO.RequestContents(
			serviceURL, 
			form);
	}

	
	private static bool IsBasicType(Type a_t)
	{
		// Structs count as basic types too and are sent through ToString. Everything else is sent
		// as JSON.
		return a_t.IsPrimitive || a_t.IsEnum || a_t.IsValueType || a_t == BasicReflectionTypes.StringType;
	}
	
	private static WWWForm Encode(Dictionary<string, object> a_form)
	{
		WWWForm retVal = new WWWForm();
		if (null != a_form)
		{
			foreach (KeyValuePair<string, object> pair in a_form)
			{
				// Null values are left out of the form rather than sent empty.
				if (null == pair.Value)
				{
					continue;
				}
				if (IsBasicType(pair.Value.GetType()))
				{
					retVal.AddField(pair.Key, pair.Value.ToString());
				}
				else
				{
					retVal.AddField(pair.Key, ToJson(pair.Value));
				}
			}
		}
		return retVal;
	}

	private static IEnumerator RequestCheck(ServiceRequest a_req, Action<ServiceResponse> a_onDone)
	{
		while (!a_req.isDone)
		{
    			yield return null;
		}
		if (null != a_onDone)
		{
			// Response is null when the request failed.
			a_onDone(a_req.Response);
		}
	}
	
	private static string Append(string a_url, string a_str)
	{
		// a_url must be non-empty. ("a/", "b") and ("a", "b") both give "a/b".
		if (string.IsNullOrEmpty(a_str))
		{
			return a_url;
		}
		if (a_url[a_url.Length-1] != '/')
		{
			a_url += '/';
		}
		a_url += a_str;
		return a_url;
	}
}
