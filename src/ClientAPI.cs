/*
 * Turns a service response into a typed payload: a null response or any status but OK yields
 * default(T), and an OUT_OF_DATE status first runs a client version check.
 */
using System.Timers;
using static KIServiceClient;
using Platform.Logging;
using UnityEngine;
using Platform.Utility;

public static class ClientAPI
{
    /// <summary>
    /// Validates only for its side effects and drops the payload.
    /// </summary>
    public static void HandleResponseValidation(ServiceResponse a_response)
    {
        ValidateResponse<object>(a_response);
    }
    
    public static T ValidateResponse<T>(ServiceResponse a_response)
    {
        if (a_response == null)
        {
            return default(T);
        }

        if (a_response.StatusCode == WebResponseCodes.OK)
            return a_response.Get<T>();

        if (a_response.StatusCode == WebResponseCodes.OUT_OF_DATE)
        {
            ClientVersionCheck clientVersionCheck = new ClientVersionCheck();
            clientVersionCheck.Run();
        }

        return default(T);
    }
}
