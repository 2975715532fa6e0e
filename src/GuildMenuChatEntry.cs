/*
 * Base for a chat line that shows a message's author avatar, its text and a relative age such as
 * "2h 5m " followed by a localized "ago" suffix. RefreshView stores the message and fills all
 * three parts, while UpdateTimeStamp recomputes only the age from the stored message.
 */
using UnityEngine;
using UnityEngine.UI;



public abstract class GuildMenuChatEntry : PlayerAvatarItem 
{
    protected const string DAY_DESCRIPTOR = "d ";
    protected const string HOUR_DESCRIPTOR = "h ";
    protected const string MIN_DESCRIPTOR = "m ";

    [SerializeField]
    protected Text m_chatText;
    [SerializeField]
    protected Text m_timeStampText;
    
    protected Platform.Chat.Message m_data;
    /// <summary>
    /// Shared by every CreateTimeStamp call on this entry, so no new builder is allocated each
    /// time.
    /// </summary>
    protected System.Text.StringBuilder m_timeStamp = new System.Text.StringBuilder();

    public void ClearChatEntry()
    {
        Clear();
        m_data = null;
    }

    public virtual void RefreshView(Platform.Chat.Message a_data)
    {
        m_data = a_data;


        // A null message clears the avatar and the text line below.
        InitializeAvatarItem(m_data == null ? null : m_data.Author);

        if (m_chatText != null)
            m_chatText.text = m_data == null ? string.Empty : m_data.Text;

        UpdateTimeStamp();

    }

    /// <summary>
    /// Does nothing until RefreshView has stored a non-null message; it measures against the
    /// current clock, so repeated calls advance the shown age.
    /// </summary>
    public void UpdateTimeStamp()
    {
        if (m_timeStampText != null && m_data != null)
            m_timeStampText.text = CreateTimeStamp(m_data.CreateTime);
    }

    /// <summary>
    /// Shows only the two largest units: 1 day 3 h 20 min gives "1d 3h " plus the ago text. 45 s
    /// gives the now text, and so does a time in the future, whose parts are all zero or negative.
    /// </summary>
    protected string CreateTimeStamp(System.DateTime a_time)
    {
        // Empties the shared builder so text from the previous call is not kept.
        m_timeStamp.Remove(0, m_timeStamp.Length);
        System.TimeSpan timeSinceLastUpdate = System.DateTime.UtcNow.Subtract(a_time);

        if (timeSinceLastUpdate.Days > 0)
        {
            m_timeStamp.Append(timeSinceLastUpdate.Days + DAY_DESCRIPTOR + timeSinceLastUpdate.Hours + HOUR_DESCRIPTOR + Platform.Utility.MonoSingleton<GameClient>.Instance.ClientConstants.AgoDescriptorText.Text );
        }
        else if (timeSinceLastUpdate.Hours > 0)
        {
            m_timeStamp.Append(timeSinceLastUpdate.Hours + HOUR_DESCRIPTOR + timeSinceLastUpdate.Minutes + MIN_DESCRIPTOR + Platform.Utility.MonoSingleton<GameClient>.Instance.ClientConstants.AgoDescriptorText.Text );
        }
        else if (timeSinceLastUpdate.Minutes > 0)
        {
            m_timeStamp.Append(timeSinceLastUpdate.Minutes + MIN_DESCRIPTOR + Platform.Utility.MonoSingleton<GameClient>.Instance.ClientConstants.AgoDescriptorText.Text );
        }
        else
        {
            m_timeStamp.Append( Platform.Utility.MonoSingleton<GameClient>.Instance.ClientConstants.NowText.Text );
        }

        return m_timeStamp.ToString();
    }
}
