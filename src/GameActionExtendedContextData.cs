using System;
using UnityEngine;


/// <summary>
/// Classes for providing extended data for general purposes of transient game action data
/// </summary>
public class ExtendedContextData
{
    /// <summary>
    /// Held weakly so this data does not keep its owning context alive.
    /// </summary>
    private WeakReference m_owner;

    public ExtendedContextData()
    {

    }

    public int ID { get; set; }

    /// <summary>
    /// Returns null once the owner has been collected or was never set.
    /// </summary>
    public GameActionContext Owner
    {
        get
        {
            GameActionContext returnValue = null;
            if (m_owner != null && m_owner.IsAlive)
            {
                returnValue = m_owner.Target as GameActionContext;
            }
            return (returnValue);
        }
        set
        {
            m_owner = new WeakReference(value);
        }
    }

    protected ExtendedContextData Self { get; set; }

    /// <summary>
    /// Hashes a string into an ID; different strings can share an ID.
    /// </summary>
    public static int GenerateID(string a_ID)
    {
        return ((int)HashAlgorithms.DJBHash(a_ID));
    }

    public virtual void Clear()
    {
    }

}

/// <summary>
/// Simple counting class for storing an integer
/// </summary>
public class CountContextData : ExtendedContextData
{
    public CountContextData()
    {

    }

    public int Count { get; set; }
}

/// <summary>
/// Simple Transform structure for storing Transorm references
/// </summary>
public class TransformContextData : ExtendedContextData
{
    public TransformContextData()
    {

    }

    public Transform Transform { get; set; }
    public override void Clear()
    {
        base.Clear();
        Transform = null;
    }
}

/// <summary>
/// Context Data with a callback within it to check for object validity
/// </summary>
public class GameObjectContextData : ExtendedContextData
{
    #region members
    private GameObject m_object;
    private bool m_objectIsValid = false;
    
    #endregion
  
    public GameObjectContextData()
    {
        
    }

    public GameObject GameObject
    {
        get
        {
            return( m_object );
        }
        set
        {
            // Validity is only recomputed when the reference changes.
            if(m_object != value)
            {
                m_object = value;
                m_objectIsValid = (m_object != null);
            }
        }
    }

    public float Scale { get; set; }
  

    public override void Clear()
    {
        base.Clear();
        GameObject = null;
    }

    /// <summary>
    /// Both checks are needed: a pooled object can still be non-null after it has been given back
    /// to the pool.
    /// </summary>
    public bool IsGameObjectValid()
    {
        return (m_object != null && m_objectIsValid);
    }
    /// <summary>
    /// A new object was added to the object pool
    /// </summary>
    public void OnPoolObjectRequested(GameObject a_addedObject)
    {

        // Not used
    }
    /// <summary>
    /// An object was removed from the object pool.  Check to see if it is me, if so then invalidate this reference
    /// </summary>
    public void OnPoolObjectRemoved(GameObject a_removedObject)
    {
        // Notification of GameObject being removed only happens for pool objects
        // Avoid pooled object destruct notification if m_object is not valid
        // Check if is game object is invalid, to avoid triggering unity fake null cleanup code path
        if( a_removedObject != null && a_removedObject == m_object)
        {
            m_objectIsValid = false;
        }
    }
}
/// <summary>
/// Measures time since level load, so a level reload resets the clock under a running timer.
/// </summary>
public class ActionTimerContextData : ExtendedContextData
{
    public ActionTimerContextData()
    {

    }

    public float StartTime { get; set; }   
    public float Duration { get; set; }   

    /// <summary>
    /// Start the timer
    /// </summary>
    public void StartTimer()
    {
        StartTime = Time.timeSinceLevelLoad;
    }

    /// <summary>
    /// Get the delta from the start of the timer
    /// </summary>
    public float Delta()
    {
        return (Time.timeSinceLevelLoad - StartTime);
    }

    /// <summary>
    /// See if the timer is expired
    /// </summary>
    public bool Expired()
    {
        // With zero duration the timer is expired as soon as it starts.
        return (Delta() >= Duration);
    }
}
