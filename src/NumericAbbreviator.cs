/*
 * Converts big integers to short display strings and back, using a table of thresholds and letters
 * shared through Game.instance. The constructor fills that table with defaults when it is empty,
 * then caches it as BigInteger keys in array order. GetNumericAbbreviatedValue finds the largest
 * key not above the value and formats the value against that key, switching to exponent notation
 * past the last key. GetBigValue reverses a single trailing letter into a multiplication.
 */
using System;
using System.Collections.Generic;
using System.Text;

public class NumericAbbreviator {
	[Serializable]
	public class NumericAbbreviation {
		public string minValue;
		public string letter;
		public NumericAbbreviation(string val, string a_letter) {
			minValue = val;
			letter = a_letter;
		}
	}
	List<KeyValuePair<BigInteger, string>> m_bigIntAbbreviations = new List<KeyValuePair<BigInteger, string>>();

	public NumericAbbreviator()
	{
		SetSimStatDisplayAbbreviations();
	}

	/// <summary>
	/// Defaults are built only when the shared array is null or empty, so a table set elsewhere is
	/// used as is. The defaults grow by a factor of 100000, starting at 100000 for A. Entries are
	/// cached in array order, and GetNumericAbbreviatedValue relies on that order being ascending.
	/// </summary>
	void SetSimStatDisplayAbbreviations()
	{
		if(Game.instance.m_numericAbbreviations == null || Game.instance.m_numericAbbreviations.Length == 0)
		{
			Game.instance.m_numericAbbreviations = new NumericAbbreviation[7];
			Game.instance.m_numericAbbreviations[0] = new NumericAbbreviation("100000", "A");
			Game.instance.m_numericAbbreviations[1] = new NumericAbbreviation("10000000000", "B");
			Game.instance.m_numericAbbreviations[2] = new NumericAbbreviation("1000000000000000", "C");
			Game.instance.m_numericAbbreviations[3] = new NumericAbbreviation("100000000000000000000", "D");
			Game.instance.m_numericAbbreviations[4] = new NumericAbbreviation("10000000000000000000000000", "E");
			Game.instance.m_numericAbbreviations[5] = new NumericAbbreviation("1000000000000000000000000000000", "F");
			Game.instance.m_numericAbbreviations[6] = new NumericAbbreviation("100000000000000000000000000000000000", "G");
		}
		
		for(int i = 0; i < Game.instance.m_numericAbbreviations.Length; i++)
		{
			m_bigIntAbbreviations.Add(new KeyValuePair<BigInteger, string>(new BigInteger(Game.instance.m_numericAbbreviations[i].minValue), Game.instance.m_numericAbbreviations[i].letter));
		}
	}

	/// <summary>
	/// Attempts to parse the string into a BigInteger.
	/// </summary>
	/// <returns><c>true</c>If parsing was successful.</returns>
	/// <param name="a_value">The value to parse.</param>
	/// <param name="result">The resulting BigInteger.</param>
	public bool TryParse(string a_value, out BigInteger result) {
		// GetBigValue throws on input it cannot handle, such as an empty string, where Substring
		// gets a negative start; any exception becomes false with a zero result.
		try {
			result = GetBigValue(a_value);
		} catch(Exception) {
			result = BigInteger.CreateWithValueZero;
			return false;
		}
		return true;
	}

	/// <summary>
	/// Both branches below take every character except the trailing letter. The letter is
	/// uppercased before it is matched against the stored letters, so "3b" and "3B" both give 3 ×
	/// 10000000000 with the defaults. A letter with no match leaves the number unscaled, and input
	/// without a trailing letter is parsed whole.
	/// </summary>
	public BigInteger GetBigValue(string a_abbreviated)
	{
		string s = a_abbreviated.Substring(a_abbreviated.Length-1);
		// does the string have an alpha ending?
		if((s[0] >= 'A' && s[0] <= 'Z')|| (s[0] >= 'a' && s[0] <= 'z'))
		{
			BigInteger val;

			if(a_abbreviated.Length - 2 == 0)
			{
				val = new BigInteger(a_abbreviated.Substring(0, 1));

			} else {
				val = new BigInteger(a_abbreviated.Substring(0, a_abbreviated.Length - 1));
			}
			
			foreach(KeyValuePair<BigInteger, string> each in m_bigIntAbbreviations)
			{
				if( s.ToUpper() == (each.Value))
				{
					val *= each.Key;
					break;
				}
			}

			return val;
		}
		return new BigInteger(a_abbreviated);
	}
	
	public string GetNumericAbbreviatedValue(BigInteger val)
	{
		string displayValue = null;
		// Scans the ascending keys for the first one above val and formats val against the key
		// before it. With the defaults, 250000 stops at i = 1 and is scaled against 100000 with
		// letter A, while anything below 100000 is printed in full.
		for (int i = 0; i < m_bigIntAbbreviations.Count; i++)
		{
			if (val < m_bigIntAbbreviations[i].Key)
			{
				if (i == 0)
				{
					displayValue = val.ToString();
					return displayValue;
				}
				displayValue = GetAbbreviatedNotation(val, m_bigIntAbbreviations[i - 1].Key, m_bigIntAbbreviations[i - 1].Value);
				return displayValue;
			}
		}
		// Reached only when val is at or above every key.
		displayValue = GetAbbreviatedNotation(val);
		return displayValue;
	}
	
	public string GetNumericAbbreviatedValue(StatWrapper<BigInteger> a_value)
	{
		// Always throws, so callers must pass the wrapper's Value property to the BigInteger
		// overload instead.
		throw new Exception("GetNumericAbbreviatedValue invoked with a StatWrapper<BigInteger> parameter. This will cause problems on iOS; you must explicitly convert to a BigInteger using the Value property.");
	}
	
	private string GetAbbreviatedNotation(BigInteger val)
	{
		StringBuilder result = new StringBuilder();
		// For a 37-digit value the exponent is 36 and den is 10 to that power; the exponent letter
		// and number are appended after the scaled value.
		long exponent = val.ToString().Length -1; // BigInteger has no Math.Pow(), so the exponent is taken from the digit count
		BigInteger den = new BigInteger(10ul);
		den = den.Pow(exponent);
		GetNumericValue(result, val, den, 1000L);
		result.Append(Game.instance.m_exponentLetter);
		result.Append(exponent);

		return result.ToString();
	}

	private string GetAbbreviatedNotation(BigInteger val, BigInteger den, string l)
	{
		StringBuilder result = new StringBuilder();
		GetNumericValue(result, val, den, 10000L);
		result.Append(l);
		string s = result.ToString();
		return s;
	}
	
	private void GetNumericValue(StringBuilder result, BigInteger val, BigInteger den, long precision)
	{
		// percent is what ComputePercent returns for val against den at the given precision. Below
		// 100 it is printed as a trimmed decimal, otherwise as its integer part.
		double percent = BigInteger.ComputePercent(val, den, precision); // The last param, is basically how far you want to keep the decimal from the original value.
		if(percent < 100)
		{
			result.Append(percent);
			// take out trailing zero
			if(result.Length > 4) {
				result.Length = 4; 
				
				while(result[result.Length-1] == '0' && result.Length > 1) {
					result.Length -= 1;
					
					if(result[result.Length-1] == '.') {
						result.Length -= 1;
						break;
					}
				}
			}
		} else {
			result.Append( (int)percent );
		}
	}
}
