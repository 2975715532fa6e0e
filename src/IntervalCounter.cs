/*
 * Keeps a rolling total over the last m_IntervalsToSum seconds. Add fills the current second's
 * bucket. A static SharedTimer with a 1-second interval, made by the first instance and joined by
 * every instance, calls Update. Update queues the bucket, drops the oldest entry once the window
 * is exceeded, and resets the bucket.
 */
#region

using System.Collections.Generic;

#endregion

public class IntervalCounter
{
    public int m_IntervalsToSum;
    private BigInteger m_IntervalSum;

    private static GameUtils.SharedTimer m_tickEverySecondTimer;

    private BigInteger m_PerSecondSum;

    private Queue<BigInteger> m_SumList;

    public IntervalCounter(int a_Seconds)
    {
        m_IntervalsToSum = a_Seconds;
        m_SumList = new Queue<BigInteger>();
        m_PerSecondSum = BigInteger.CreateWithValueZero;
        m_IntervalSum = BigInteger.CreateWithValueZero;
        if (m_tickEverySecondTimer == null)
        {
            m_tickEverySecondTimer = new GameUtils.SharedTimer("IntervalCounter", 1f, true);
        }

        m_tickEverySecondTimer.m_timedEvent += Update;
    }

    public BigInteger Sum
    {
        get
        {
            m_IntervalSum = 0;
            foreach (var value in m_SumList)
            {
                m_IntervalSum += value;
            }

            return m_IntervalSum;
        }
    }

    public double Avg
    {
        // Avg divides by the full window even before it fills: with a 5-second window and 30 added
        // in the first second, Avg is 6.
        get { return (double)Sum.LongValue() / m_IntervalsToSum; }
    }

    public void Add(BigInteger a_count)
    {
        m_PerSecondSum += a_count;
    }

    public void Update() // Every Second
    {
        m_SumList.Enqueue(m_PerSecondSum);
        if (m_SumList.Count > m_IntervalsToSum)
        {
            m_SumList.Dequeue();
        }

        m_PerSecondSum = 0;
    }
}
