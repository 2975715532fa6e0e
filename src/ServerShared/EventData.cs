/*
 * Base event data whose Clone returns null, so callers reuse it.
 */
namespace ServerShared
{
	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public class EventData
	{
		public EventData()
		{}

		public virtual EventData Clone()
		{
			return( null );
		}
	}
}
