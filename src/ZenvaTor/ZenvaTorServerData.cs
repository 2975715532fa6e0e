/*
 * Plain data shapes for exchanging friend details: a player's stars, highest level, guild ID and
 * guild halo flag. Set requests carry one player's values keyed by handle ID, and a halo request
 * toggles the halo flag for a handle. A get request lists handle IDs, and its answer is a list of
 * FriendDataClient records, which add the handle ID to the fields of FriendDataServer.
 */
using System;
using System.Collections.Generic;

namespace ZenvaTor
{
    public class FriendDataServer
    {
        public long m_totalStars;
        public long m_highestLevel;
        public string m_guildID;
        public bool   m_addGuildHalo;

        public override string ToString()
        {
            // The guild ID and halo flag are left out of the text.
            return String.Format( "FriendDataServer - TotalStars[{0}] HighestLevel[{1}]", m_totalStars, m_highestLevel);
        }
    }

    public class FriendDataClient
    {
        public string m_handleID;
        public long   m_totalStars;
        public long   m_highestLevel;
        public bool   m_addGuildHalo;
        public string m_guildID;

        public override string ToString()
        {
            return String.Format("FriendDataClient - HandleID[{0}] TotalStars[{1}] HighestLevel[{2}]", m_handleID, m_totalStars, m_highestLevel);
        }
    }

    public class SetFriendDataRequest
    {
        public string m_handleID;
        public string m_guildID;
        public long m_totalStars;
        public long m_highestLevel;

        public override string ToString()
        {
            return String.Format("SetFriendDataRequest - HandleID[{0}] TotalStars[{1}] HighestLevel[{2}]", m_handleID, m_totalStars, m_highestLevel);
        }
    }

    public class SetFriendHaloRequest
    {
        public string m_handleID;
        public bool   m_addHalo;
    }

    public class GetFriendDataRequest
    {
        public List<string> m_playerHandleIDs = new List<string>();
    }

    public class GetFriendDataResponse
    {
        public List<FriendDataClient> m_friendDataList = new List<FriendDataClient>();
    }
}
