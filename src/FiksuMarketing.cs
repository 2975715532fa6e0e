/*
 * Records named marketing events in fixed slots, two one-time and five recurring, and turns a
 * posted event into a Fiksu upload chosen by the slot index where its name was stored. Initialize
 * builds a fresh hidden GameObject carrying the Fiksu component. Register sets the client id once.
 * SetOneTimeEvent or SetRecurringEvent must run before PostEvent, because PostEvent only matches
 * names that are already stored.
 */
using UnityEngine;

public class FiksuMarketing : IMarketingObject
{
    /// <summary>
    /// The slot index is added to an enum value in PostEvent, so one-time slot 1 uploads EVENT2 + 1
    /// and recurring slot 4 uploads EVENT1 + 4.
    /// </summary>
    static readonly int ONE_TIME_EVENT_COUNT = 2;
    static readonly int RECURRING_EVENT_COUNT = 5;
    private string[] m_oneTimeEvents = new string[ONE_TIME_EVENT_COUNT];
    private string[] m_recurringEvents = new string[RECURRING_EVENT_COUNT];

    public void Initialize() 
    {
        Debug.Log("FiksuMarketing.Initialize");

        // Any earlier object with this name is destroyed first, so a second Initialize leaves one
        // object instead of two.
        GameObject fiksuGameObject = GameObject.Find("Fiksu");
        if (fiksuGameObject != null)
        {
            GameObject.DestroyImmediate(fiksuGameObject);
        }
        fiksuGameObject = new GameObject("Fiksu");
        fiksuGameObject.AddComponent<Fiksu>();
        fiksuGameObject.hideFlags = HideFlags.HideInHierarchy | HideFlags.DontSaveInEditor | HideFlags.NotEditable;
        fiksuGameObject.DontDestroyOnLoad();
        fiksuGameObject.SetActive(true);
    }

    public void Register(string a_cid)
    {
        // Only the first id counts: once a client id is set, later calls neither change it nor
        // upload again.
        if (Fiksu.GetClientID() == string.Empty)
        {
            Fiksu.SetClientID(a_cid);
            Fiksu.UploadRegistration(Fiksu.FiksuRegistrationEvent.EVENT1);
        }
    }

    /// <summary>
    /// Takes the first empty slot; with name Level and parameter 3 the stored name is Level_3.
    /// Duplicates are not checked, and false means every slot is taken.
    /// </summary>
    public bool SetOneTimeEvent(string a_eventName, int? a_param = null)
    {
        for (var i=0; i<ONE_TIME_EVENT_COUNT; ++i)
        {
            if (string.IsNullOrEmpty(m_oneTimeEvents[i]))
            {
                m_oneTimeEvents[i] = a_eventName;
                if (a_param != null)
                {
                    m_oneTimeEvents[i] += "_" + a_param.ToString();
                }
                return true;
            }
        }
        return false;
    }

    public bool SetRecurringEvent(string a_eventName, int? a_param = null)
    {
        for (var i = 0; i < RECURRING_EVENT_COUNT; ++i)
        {
            if (string.IsNullOrEmpty(m_recurringEvents[i]))
            {
                m_recurringEvents[i] = a_eventName;
                if (a_param != null)
                {
                    m_recurringEvents[i] += "_" + a_param.ToString();
                }
                return true;
            }
        }
        return false;
    }

    public bool PostEvent(string a_event, params object[] a_params)
    {
        //add extra id to the level input
        string _event = a_event;
        float _price = 0;
        string _currencyCode = "USD";

        // Three or more parameters mean level, amount, currency; two mean amount, currency; one
        // means level. PostEvent("Level", 3) therefore looks for Level_3 with price 0 and USD.
        if (a_params != null)
        {
            if (a_params.Length > 2)
            {
                _event += (a_params[0] is int) ? "_" + a_params[0].ToString() : string.Empty;
                _price = FetchCurrencyAmount(a_params[1]);
                _currencyCode = (a_params[2] is string) ? (string)a_params[2] : "USD";
            }
            else if (a_params.Length > 1)
            {
                _price = FetchCurrencyAmount(a_params[0]);
                _currencyCode = (a_params[1] is string) ? (string)a_params[1] : "USD";
            }
            else if (a_params.Length > 0)
            {
                _event += (a_params[0] is int) ? "_" + a_params[0].ToString() : string.Empty;
            }
        }

        bool eventFound = false;
        // One-time names are searched first, so a name stored in both lists only uploads a
        // registration.
        for (var i=0; i<ONE_TIME_EVENT_COUNT; ++i)
        {
            if (_event == m_oneTimeEvents[i])
            {
                Fiksu.UploadRegistration(i+Fiksu.FiksuRegistrationEvent.EVENT2);
                eventFound = true;
                break;
            }
        }
        if (!eventFound)
        {
            for (var i=0; i<RECURRING_EVENT_COUNT; ++i)
            {
                if (_event == m_recurringEvents[i])
                {
                    Fiksu.UploadPurchase(i + Fiksu.FiksuPurchaseEvent.EVENT1, _price, _currencyCode);
                    eventFound = true;
                    break;
                }
            }
        }
        return eventFound;
    }

    /// <summary>
    /// Only float and decimal amounts are read; an int or double amount gives 0.
    /// </summary>
    private float FetchCurrencyAmount(object a_param)
    {
        if (a_param is float)
        {
            return (float)a_param;
        }
        else if (a_param is decimal)
        {
            return (float)System.Convert.ToDouble((decimal)a_param);
        }
        return 0;
    }
}
