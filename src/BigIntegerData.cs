using ServerShared;

/// <summary>
/// Event payload carrying one amount, such as gold added or damage applied.
/// </summary>
public class BigIntegerData : EventData
{
	public BigInteger m_bigInteger;

	public BigIntegerData()
	{
	}
}
