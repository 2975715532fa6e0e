/*
 * Wraps a state key value, with equality and hashing by that value alone; m_debugID is ignored for
 * both. ToString appends m_debugID in parentheses, so key 3 with debug id "Open, Close" prints "3
 * (Open, Close)".
 */
using UnityEngine;

public class SMKey 
{
    public string m_debugID;
    public SMKey() {}
}

public class SMKey<TKey> : SMKey
{
    private TKey m_value;

    public SMKey(TKey a_key)
    {
        m_value = a_key;
    }

    public override bool Equals(object a_obj)
    {
        SMKey<TKey> other = a_obj as SMKey<TKey>;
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
        if (string.IsNullOrEmpty(m_debugID))
        {
            return m_value.ToString();
        }

        return m_value.ToString() + " (" + m_debugID + ")";
    }
}
