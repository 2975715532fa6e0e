/*
 * Wraps an event value so that events compare and hash by that value, letting separately created
 * instances act as the same dictionary key. Instances with different type arguments never compare
 * equal.
 */
using UnityEngine;

public class SMEvent
{
    public SMEvent() {}
}

public class SMEvent<TEvent> : SMEvent
{
    public TEvent m_value;

    public SMEvent(TEvent a_event)
    {
        m_value = a_event;
    }

    public override bool Equals(object a_obj)
    {
        SMEvent<TEvent> other = a_obj as SMEvent<TEvent>;
        if (other == null)
        {
            return false;
        }

        return m_value.Equals(other.m_value);
    }

    public override int GetHashCode()
    {
        return m_value.GetHashCode();
    }

    public override string ToString()
    {
        return m_value.ToString();
    }
}
