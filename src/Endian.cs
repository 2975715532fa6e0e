/*
 * Converts integers and byte arrays between the machine's byte order and a requested one. Every
 * overload first compares the requested order with BitConverter.IsLittleEndian and returns the
 * input untouched when they match; otherwise it reverses the bytes. Signed values are
 * reinterpreted as unsigned before shifting, so right shifts bring in zeros rather than copies of
 * the sign bit, and the result is cast back.
 */
using System;

public class Endian {
	public static Int16 Swap(bool a_requestLittleEndian, Int16 a_data) {
		if (a_requestLittleEndian != BitConverter.IsLittleEndian) {
			UInt16 temp = (UInt16)a_data;
			
			// Example: 0x1234 becomes 0x3412, as the low byte moves up and the high byte moves
			// down.
			return (Int16)((((temp & 0xFF) << 8) | ((temp >> 8) & 0xFF)));
		} else {
			return a_data;
		}
	}

	public static UInt16 Swap(bool a_requestLittleEndian, UInt16 a_data) {
		if (a_requestLittleEndian != BitConverter.IsLittleEndian) {
			UInt16 temp = a_data;
			
			return (UInt16)((((temp & 0xFF) << 8) | ((temp >> 8) & 0xFF)));
		} else {
			return a_data;
		}
	}

	public static Int32 Swap(bool a_requestLittleEndian, Int32 a_data) {
		if (a_requestLittleEndian != BitConverter.IsLittleEndian) {
			UInt32 temp = (UInt32)a_data;
			
			// Each mask isolates one byte and the shift moves it to the mirrored position, so
			// 0x11223344 becomes 0x44332211.
			return (Int32)(((temp & 0x000000FF) << 24) |
				((temp & 0x0000FF00) << 8) |
				((temp & 0x00FF0000) >> 8) |
				((temp & 0xFF000000) >> 24));
		} else {
			return a_data;
		}
	}

	public static UInt32 Swap(bool a_requestLittleEndian, UInt32 a_data) {
		if (a_requestLittleEndian != BitConverter.IsLittleEndian) {
			UInt32 temp = a_data;
			
			return ((temp & 0x000000FF) << 24) |
				((temp & 0x0000FF00) << 8) |
				((temp & 0x00FF0000) >> 8) |
				((temp & 0xFF000000) >> 24);
		} else {
			return a_data;
		}
	}

	public static Int64 Swap(bool a_requestLittleEndian, Int64 a_data) {
		if (a_requestLittleEndian != BitConverter.IsLittleEndian) {
			System.UInt64 temp = (System.UInt64)a_data;
			
			// Same pattern over eight bytes: byte k moves to byte 7 minus k.
			return (Int64)((temp & 0x00000000000000FF) << 56 |
				(temp & 0x000000000000FF00) << 40 |
				(temp & 0x0000000000FF0000) << 24 |
				(temp & 0x00000000FF000000) << 8 |
				(temp & 0x000000FF00000000) >> 8 |
				(temp & 0x0000FF0000000000) >> 24 |
				(temp & 0x00FF000000000000) >> 40 |
				(temp & 0xFF00000000000000) >> 56);
		} else {
			return a_data;
		}
	}

	public static System.UInt64 Swap(bool a_requestLittleEndian, System.UInt64 a_data) {
		if (a_requestLittleEndian != BitConverter.IsLittleEndian) {
			System.UInt64 temp = a_data;
			
			return (temp & 0x00000000000000FF) << 56 |
					(temp & 0x000000000000FF00) << 40 |
					(temp & 0x0000000000FF0000) << 24 |
					(temp & 0x00000000FF000000) << 8 |
					(temp & 0x000000FF00000000) >> 8 |
					(temp & 0x0000FF0000000000) >> 24 |
					(temp & 0x00FF000000000000) >> 40 |
					(temp & 0xFF00000000000000) >> 56;
		} else {
			return a_data;
		}
	}

	/// <summary>
	/// Reverses the whole array in place rather than returning a copy; with an odd length the
	/// middle byte stays put, and an empty array is left as is.
	/// </summary>
	public static void Swap(bool a_requestLittleEndian, byte[] a_Data) {
		if (a_requestLittleEndian != BitConverter.IsLittleEndian) {
			int index1 = 0;
			int index2 = 0;
			byte temp;
			int len = a_Data.Length / 2;

			for (int i = 0 ; i < len ; ++i) {
				index1 = i;
				index2 = (a_Data.Length - 1) - index1;

				temp = a_Data[index1];

				a_Data[index1] = a_Data[index2];
				a_Data[index2] = temp;
			}
		}
	}
}
