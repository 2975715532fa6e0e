using ServerShared;

/// <summary>
/// Payload of EVENT_ON_COLLECT_BOOST_SPELL: the boost that was collected.
/// </summary>
public class BoostCreateData : EventData
{
	public BoostAsset m_boost;

	public BoostCreateData()
	{
	}
}
