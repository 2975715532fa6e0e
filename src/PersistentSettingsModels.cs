/*
 * Stores a BigFloat inside SecureData as its string form and reads it back by parsing; BasicTypes
 * caches the Type objects that GetDataType reports, so the save/load side sees a plain string.
 */
using System;
using System.Xml.Serialization;
using System.IO.Compression;
using Platform;
using Platform.Security;
using Platform.Utility;

public class BasicTypes
{
	public static System.Type ByteType = typeof(byte);
	public static System.Type BoolType = typeof(bool);
	public static System.Type UShortType = typeof(ushort);
	public static System.Type ShortType = typeof(short);
	public static System.Type UIntType = typeof(uint);
	public static System.Type IntType = typeof(int);
	public static System.Type ULongType = typeof(ulong);
	public static System.Type LongType = typeof(long);
	public static System.Type FloatType = typeof(float);
	public static System.Type DoubleType = typeof(double);
	public static System.Type DecimalType = typeof(decimal);
	public static System.Type StringType = typeof(string);
}

[System.Serializable]
public class SecureBigFloat : SecureData
{
	public SecureBigFloat() { SetData(new BigFloat().ToString()); }
	public SecureBigFloat(BigFloat a_value) { SetData(a_value == null ? new BigFloat().ToString() : a_value.ToString()); }
	public static System.Type SecureBigFloatType = typeof(SecureBigFloat);
	public BigFloat Data
	{
		get
		{
			// The as cast gives null when the stored object is missing or of another type, which
			// sends control to the reset below.
			string stringValue = (GetData() as string);
			if (stringValue != null)
				return new BigFloat(stringValue);

			// if not string value, then reset it back to default
			SetData(new BigFloat().ToString());
			// Reads back what SetData just stored rather than returning a fresh default, so the
			// result matches the stored string.
			return new BigFloat((GetData() as string));
		}
		set
		{
			SetData(value.ToString());
		}
	}
	// return the C# type we want for the save/load Design Model access
	public override System.Type GetDataType() { return BasicTypes.StringType; }
}
