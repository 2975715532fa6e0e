/*
 * Returns a GameObject to the pool manager after a delay, using a Runnable timer whose id also
 * marks whether the return is still pending.
 */
using UnityEngine;

public class TimedReturnObject
{
    private GameObject m_object;
    private string m_timerID;

    #region Constructors

    public TimedReturnObject(GameObject a_object, float a_time)
    {
        // A null object starts no timer and registers nothing, so Running stays false.
        if (a_object != null)
        {
            m_object = a_object;
            m_timerID = GameUtils.AddTimer(ReturnObject, "TimedReturnObj", a_time, false, -1f, true);
            GameClient.Instance.PoolManager.RegisterTimedReturn(this, m_object);
        }
    }

    #endregion

    #region Public Properties

    /// <summary>
    /// The id is cleared both by StopTimer and when the timer fires, so Running is false after
    /// either.
    /// </summary>
    public bool Running { get { return !string.IsNullOrEmpty(m_timerID); } }

    #endregion

    #region Public Methods

    public void StopTimer()
    {
        if (Running)
        {
            Runnable.Cancel(m_timerID);
            m_timerID = null;
        }
    }

    public void ForceTrigger()
    {
        // Cancelling first stops the timer from returning the object a second time.
        if (!Running) { return; }
        StopTimer();
        ReturnObject();
    }

    public GameObject GetObject() { return m_object; }

    #endregion

    #region Protected Methods

    protected void ReturnObject()
    {
        if (m_object != null)
        {
            m_timerID = null;
            GameClient.Instance.PoolManager.ReturnObject(m_object);
            // Clearing the reference makes any further call do nothing.
            m_object = null;
        }
    }
    #endregion
}
