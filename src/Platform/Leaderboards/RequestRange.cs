/*
 * Mutable holder for a score request's lowest rank, highest rank and result count, used by
 * Leaderboard's range properties.
 */
namespace Platform.Leaderboards
{
    public class RequestRange
    {
        public RequestRange()
        {

        }

        public long Min
        {
            get;
            set;
        }

        public long Max
        {
            get;
            set;
        }

        public int Count
        {
            get;
            set;
        }
    }
}
