/*
 * Keeps a BigInteger inside a SecureData store as its decimal string, and caches the parsed value
 * so repeated reads don't parse again. Reading Data parses the stored string on first access, and
 * the setter updates the cache and the store together.
 */
using UnityEngine;
using System;
using Platform.Security;

[Serializable]
public class SecureBigInteger : SecureData
{
    public static Type 		SecureBigIntegerType = typeof(SecureBigInteger);
    
    //Caching to avoid unneeded conversions
    private BigInteger m_valueCached;

    public BigInteger Data
    {
        get
        {
            // Neither constructor fills the cache, so the first read after construction parses
            // whatever string was stored.
            if (m_valueCached == null)
            {
                string valueString = GetData() as string;
                if (valueString != null)
                    m_valueCached = new BigInteger(valueString);
                else
                {
                    // When the stored value is missing or not a string, zero is written back so
                    // the store and the cache agree.
                    SetData(BigInteger.ZeroString);
                    m_valueCached = BigInteger.CreateWithValueZero;
                }
            }
            return m_valueCached;
        }
        set
        {
            m_valueCached = value;
            SetData(m_valueCached.ToString());
        }
    }
    
    //////////////////////////////////////////////////////////////////////////
    //Constructor and Destructor Section
    //////////////////////////////////////////////////////////////////////////
    public SecureBigInteger()
    {
        SetData(BigInteger.ZeroString);
    }

    //Use this when we want to initialize the value than serialize the object
    public SecureBigInteger(BigInteger a_value)
    {
        // A null argument is stored as zero.
        SetData((a_value != null) ? a_value.ToString() : BigInteger.ZeroString);
    }

    //////////////////////////////////////////////////////////////////////////
    //Public and Protected Section
    //////////////////////////////////////////////////////////////////////////
    public override Type GetDataType()
    {
        // Reports string as the stored type because the number is kept as text.
        return BasicTypes.StringType;
    }

}
