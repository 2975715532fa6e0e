/*
 * One stat row in the tracked stats list: TrackedStatsDisplay instantiates it and fills its name
 * and value text fields.
 */
using UnityEngine;
using UnityEngine.UI;

public class TrackedStatsDisplayPanel : MonoBehaviour
{
    [SerializeField]private Text m_StatNameField;
    [SerializeField]private Text m_StatValueField;

    public void SetName(string a_name)
    {
        m_StatNameField.text = a_name;
    }

    public void SetValue(string a_Value)
    {
        m_StatValueField.text = a_Value;
    }
}
