/*
 * Weighted random picker that keeps options and their integer weights in a list. The weight total
 * is cached and recomputed only after an add or remove sets the dirty flag. Select draws a point
 * within that total and walks the list in order.
 */
using System;
using System.Collections.Generic;

public class SelectRandom<T> {
    private double m_totalChance;
    protected List<RandomPair<T>> m_options = new List<RandomPair<T>>();

    private System.Random m_randomNumber = new System.Random();
    private bool m_isDirty = true;

    public SelectRandom() { }
    /// <summary>
    /// Copies the list, not the pairs it holds, and starts dirty so the total is recomputed on
    /// first use.
    /// </summary>
    public SelectRandom(SelectRandom<T> a_source) {
        m_options = new List<RandomPair<T>>(a_source.m_options);
    }
    public bool IsNullOrEmpty { get { return m_options.IsNullOrEmpty(); } }
    public bool IsEmpty { get { return m_options.Count == 0; } }
    public int Count { get { return m_options.Count; } }

    /// <summary>
    /// Builds a fresh list on each call, in insertion order.
    /// </summary>
    public List<T> Options
    {
        get
        {
            List<T> options = new List<T>();
            foreach(RandomPair<T> each in m_options) {
                options.Add(each.Option);
            }
            return options;
        }
    }

    public void AddOption(T a_option, int a_weight) {
        RandomPair<T> option = new RandomPair<T>(a_option, a_weight);
        m_options.Add(option);

        // entry changed, indicate that it is dirty
        m_isDirty = true;
    }

    public T Select() {
        return Select(m_randomNumber);
    }

    public double GetTotalChance() {
        if(m_isDirty) {
            m_totalChance = 0;
            for(int i = 0; i < m_options.Count; ++i) {
                RandomPair<T> option = m_options[i];
                m_totalChance += option.Weight;
            }
            m_isDirty = false;
        }
        return m_totalChance;
    }

    public T Select(System.Random a_randomNumber) {
        if(IsEmpty) {
            return default(T);
        }
        
        double totalChance = GetTotalChance();
        // With weights 1 and 3 the total is 4: a draw of 2.5 leaves 1.5 after the first weight and
        // −1.5 after the second, so the second option is chosen.
        double hit = a_randomNumber.NextDouble() * totalChance;

        foreach(RandomPair<T> each in m_options) {
            hit -= each.Weight;
            if(hit <= 0) {
                return each.Option;
            }
        }

        // Reached only if subtracting every weight still leaves hit above zero.
        return default(T);
    }

    public T SelectAndRemove()
    {
        T result = Select();
        RemoveOption(result);
        return result;
    }

    public void RemoveOption(T a_option, bool a_removeAll = false)
    {
        // i advances only when nothing was removed, so with a_removeAll no adjacent match is
        // skipped; otherwise only the first match is removed.
        for(int i = 0; i < m_options.Count; ) {
            RandomPair<T> option = m_options[i];
            if(option.Option.Equals(a_option)) {
                m_options.RemoveAt(i);
                m_isDirty = true;

                if(!a_removeAll) {
                    break;
                }
            } else {
                ++i;
            }
        }
    }
}
