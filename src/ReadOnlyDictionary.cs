using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A read-only view of a dictionary: it follows the dictionary it wraps; made with no dictionary
/// it is empty.
/// </summary>
public class ReadOnlyDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
{
	private IDictionary<TKey, TValue> m_dictionary;

	public ReadOnlyDictionary() : this(new Dictionary<TKey, TValue>())
	{
	}

	public ReadOnlyDictionary(IDictionary<TKey, TValue> a_dictionary)
	{
		m_dictionary = a_dictionary;
	}

	public int Count
	{
		get { return m_dictionary.Count; }
	}

	public ICollection<TKey> Keys
	{
		get { return m_dictionary.Keys; }
	}

	public ICollection<TValue> Values
	{
		get { return m_dictionary.Values; }
	}

	public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
	{
		return m_dictionary.GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}
}
