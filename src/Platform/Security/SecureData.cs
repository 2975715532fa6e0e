/*
 * Stores a single float, double, int, long, decimal or string as encrypted bytes. Encode turns the
 * value into raw bytes and encrypts them with the Stable key; Decode reverses that, falling back
 * to the DeviceSpecific key when the Stable attempt returns null. SecureData holds only the
 * encrypted bytes and leaves the type to subclasses through GetDataType. SecureDataT<T> adds a
 * typed Data property and implicit conversions, and the concrete Secure classes fix T and give the
 * serializer a parameterless constructor. The plain value is never kept in a field, so each read
 * of Data decrypts again.
 */
using System;
using System.Text;
using UnityEngine;

namespace Platform.Security
{
	[Serializable]
	public abstract class SecureData
	{
		public static Type SecureDataType = typeof(SecureData);

		[PropertyFlags(PropertyFlags.PF_SAVE), SerializeField]
		protected byte[] m_EncodedData;

		public byte[] EncodedData
		{
			get { return m_EncodedData; }
			set { m_EncodedData = value; }
		}

		/// <summary>
		/// Tells Decode which branch to use, since the stored bytes carry no type marker of their
		/// own.
		/// </summary>
		public abstract Type GetDataType();

		public object GetData()
		{
			return Decode(m_EncodedData, GetDataType());
		}

		public void SetData(object a_Data)
		{
			m_EncodedData = Encode(a_Data);
		}

		public static object Decode(byte[] a_EncodedData, Type a_DataType)
		{
			// Null or empty input, a failed decrypt, or an empty result all return null.
			if (a_EncodedData != null && a_EncodedData.Length > 0)
			{
				byte[] bytes = Encryption.Decode(a_EncodedData, Encryption.KeyType.Stable);

				if (bytes == null)
				{
					bytes = Encryption.Decode(a_EncodedData, Encryption.KeyType.DeviceSpecific);
				}

				if (bytes != null && bytes.Length > 0)
				{
					
					// Fixed-size types read from offset 0, so the decrypted bytes must be at least
					// 4 bytes long for float and int, 8 for double and long, and 16 for decimal.
					if (a_DataType == BasicReflectionTypes.FloatType)
					{
						return BitConverter.ToSingle(bytes, 0);
					}
					else if (a_DataType == BasicReflectionTypes.DoubleType)
					{
						return BitConverter.ToDouble(bytes, 0);
					}
					else if (a_DataType == BasicReflectionTypes.IntType)
					{
						return BitConverter.ToInt32(bytes, 0);
					}
					else if (a_DataType == BasicReflectionTypes.LongType)
					{
						return BitConverter.ToInt64(bytes, 0);
					}
                    else if(a_DataType == BasicReflectionTypes.DecimalType)
                    {
                        // Reads the four ints that decimal.GetBits produced in Encode, 4 bytes
                        // apart at offsets 0, 4, 8 and 12.
                        int[] bits = new int[4];
                        for(int nIdx = 0; nIdx < 4; nIdx++)
                        {
                            bits[nIdx] = bytes.IntAtOffset(nIdx * 4);
                        }
                        return new decimal(bits);
                    }
                    else if (a_DataType == BasicReflectionTypes.StringType)
					{
                        // The low bit of the first byte picks the header. Clear means a 1-byte
                        // header holding length*2; set means a 4-byte int holding 1 + length*2.
                        // For example, a 5-byte string has header byte 10 with data from offset 1,
                        // and a 200-byte string has header int 401, which shifts back to 200, with
                        // data from offset 4.
                        bool bSmall = (bytes[0] & 0x1) == 0;
                        int nLength = bSmall ? bytes[0] >> 1 : (bytes.IntAtOffset(0) >> 1);
						// A stored length of zero falls through to the final return null.
						if (nLength > 0)
						{
							return Encoding.UTF8.GetString(bytes, bSmall ? 1 : 4, nLength);
						}
					}
					else
                        throw new NotImplementedException("SecureData doesn't support serializing type " + a_DataType);
				}
			}

			return null;
		}

		/// <summary>
		/// Returns null for null input and throws NotImplementedException for any type outside the
		/// six supported ones. The runtime type must match exactly, so, for example, a short is not
		/// accepted.
		/// </summary>
		public static byte[] Encode(object a_Data)
		{
			if (a_Data != null)
			{
				byte[] dataBytes = null;

				Type dataType = a_Data.GetType();

				if (dataType == BasicReflectionTypes.FloatType)
				{
					dataBytes = BitConverter.GetBytes((float)a_Data);
				}
				else if (dataType == BasicReflectionTypes.DoubleType)
				{
					dataBytes = BitConverter.GetBytes((double)a_Data);
				}
				else if (dataType == BasicReflectionTypes.IntType)
				{
					dataBytes = BitConverter.GetBytes((int)a_Data);
				}
				else if (dataType == BasicReflectionTypes.LongType)
				{
					dataBytes = BitConverter.GetBytes((long)a_Data);
				}
                else if(dataType == BasicReflectionTypes.DecimalType)
                {
                    dataBytes = new byte[(sizeof(int)*4)];
                    int[] bits = decimal.GetBits((decimal)a_Data);
                    for(int nIdx = 0; nIdx < 4; nIdx++)
                    {
                        bits[nIdx].CopyToBytes(dataBytes, nIdx * 4);
                    }
                }
				else if (dataType == BasicReflectionTypes.StringType)
				{
					string sData = (string)a_Data;
					
					int nLength = Encoding.UTF8.GetByteCount(sData);
                    // Lengths under 128 fit in one byte after the shift left, since 127*2 = 254.
                    bool bSmall = nLength < 128;
					
					if(bSmall == true)
					{
						dataBytes = new byte[1 + Encoding.UTF8.GetByteCount(sData)];
						dataBytes[0] = (byte)(nLength << 1);
					}
					else
					{
						dataBytes = new byte[4 + Encoding.UTF8.GetByteCount(sData)];
						// The added 1 sets the low bit that Decode tests to recognise the 4-byte
						// header.
						nLength = 1 + (nLength << 1);
						nLength.CopyToBytes(dataBytes, 0);
					}
					
					if(sData.Length > 0)
					{
						byte[] encodedString = Encoding.UTF8.GetBytes(sData);
						Array.Copy(encodedString, 0, dataBytes, bSmall ? 1 : 4, encodedString.Length);
					}
				}
                else
                    throw new NotImplementedException("SecureData doesn't support serializing type " + dataType);

			    // Always encrypts with the Stable key, whichever key the previous bytes were
			    // decoded with.
			    return Encryption.Encode(dataBytes, Encryption.KeyType.Stable);
			}

			return null;
		}
	}

	/// <summary>
	/// Typed wrapper: Data encrypts on set and decrypts on get, casting the result to T.
	/// </summary>
	public class SecureDataT<T> : SecureData
	{
		public static Type SecureDataTType = typeof(SecureDataT<T>);

		public T Data
		{
			set { SetData(value); }
			get { return (T) GetData(); }
		}

		/// <summary>
		/// Chains to the value constructor with default(T), so a fresh instance already holds
		/// encrypted bytes for 0; for string, default(T) is null and the bytes stay null.
		/// </summary>
		protected SecureDataT() : this(default(T))
		{}

		protected SecureDataT(T a_Data)
		{
			SetData(a_Data);
		}

		public override Type GetDataType()
		{
			return typeof(T);
		}

        public static implicit operator T(SecureDataT<T> a_data)
        {
            // A null wrapper converts to default(T) instead of throwing.
            return a_data != null ? a_data.Data : default(T);
        }

        public static implicit operator SecureDataT<T>(T a_data)
        {
            // Each conversion creates a new wrapper and encrypts the value again.
            return new SecureDataT<T>(a_data);
        }
	}

	[Serializable]
	public class SecureFloat : SecureDataT<float>
	{
		public static Type SecureFloatType = typeof(SecureFloat);

		/// <summary>
		/// With no explicit chain, this calls the protected base constructor, which still encodes
		/// 0f.
		/// </summary>
		public SecureFloat() // Used for property drawer, this *MUST* be deserializable.
		{}

		public SecureFloat(float a_Value)
			:
			base(a_Value)
		{}

        public static implicit operator SecureFloat(float a_data)
        {
            return new SecureFloat(a_data);
        }
	}

	[Serializable]
	public class SecureDouble : SecureDataT<double>
	{
		public static Type SecureDoubleType = typeof(SecureDouble);

		public SecureDouble() // Used for property drawer, this *MUST* be deserializable.
			:
			this(0.0)
		{}

		public SecureDouble(double a_Value)
			:
			base(a_Value)
		{}

        /// <summary>
        /// Takes an int, not a double; the int widens to double in the constructor call.
        /// </summary>
        public static implicit operator SecureDouble(int a_data)
        {
            return new SecureDouble(a_data);
        }
	}

	[Serializable]
	public class SecureInt : SecureDataT<int>
	{
		public static Type SecureIntType = typeof(SecureInt);

		public SecureInt() // Used for property drawer, this *MUST* be deserializable.
			:
			this(0)
		{}

		public SecureInt(int a_Value)
			:
			base(a_Value)
		{}

        public static implicit operator SecureInt(int a_data)
        {
            return new SecureInt(a_data);
        }
	}

	[Serializable]
	public class SecureLong : SecureDataT<long>
	{
		public static Type SecureLongType = typeof(SecureLong);

		public SecureLong() // Used for property drawer, this *MUST* be deserializable.
			:
			this(0L)
		{}

		public SecureLong(long a_Value)
			:
			base(a_Value)
		{}

        public static implicit operator SecureLong(long a_data)
        {
            return new SecureLong(a_data);
        }
	}

	[Serializable]
	public class SecureDecimal : SecureDataT<decimal>
	{
		public static Type SecureDecimalType = typeof(SecureDecimal);

		public SecureDecimal() // Used for property drawer, this *MUST* be deserializable.
		{}

		public SecureDecimal(decimal a_Value)
			:
			base(a_Value)
		{}

        public static implicit operator SecureDecimal(decimal a_data)
        {
            return new SecureDecimal(a_data);
        }
	}

	[Serializable]
	public class SecureString : SecureDataT<string>
	{
		public static Type SecureStringType = typeof(SecureString);

		/// <summary>
		/// Goes through the base default constructor with a null string, so EncodedData starts
		/// null.
		/// </summary>
		public SecureString() // Used for property drawer, this *MUST* be deserializable.
		{}

		public SecureString(string a_Value)
			:
			base(a_Value)
		{}

        public static implicit operator SecureString(string a_data)
        {
            return new SecureString(a_data);
        }
	}
}
