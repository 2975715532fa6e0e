/*
 * Encrypts or decrypts whole files in place and marks encrypted data with a fixed four-byte
 * signature prefix. IsEncrypted uses that prefix to tell the two forms apart, and each operation
 * skips data already in its target form.
 */
using System;
using System.IO;

namespace Platform.Security
{
    public class SecureFile
    {
		private static byte[] ENCRYPT_SIG = new byte[] {(byte)'E', (byte)'N', (byte)'C', (byte)'Y'};

		public static bool Encode(string a_sPath)
		{
			// Fills the encryption data path from the stable files directory only when it has not
			// been set yet.
			if (string.IsNullOrEmpty(Encryption.PersistDataPath))
			{
				Encryption.PersistDataPath = OS.GetStableFilesDirectory(false);
			}

			byte[] fileData = File.ReadAllBytes(a_sPath);

			// Returns false and leaves the file untouched if it already starts with the signature.
			if (IsEncrypted(fileData))
			{
				return false;
			}

			byte[] encryptedData = Encode(fileData);

			File.WriteAllBytes(a_sPath, encryptedData);

			return true;
		}

		public static byte[] Encode(byte[] a_Data)
		{
			byte[] encryptedData = Encryption.Encode(a_Data, Encryption.KeyType.Stable);

			// The output is the signature followed by the Stable-key ciphertext.
			byte[] encodedData = new byte[encryptedData.Length + ENCRYPT_SIG.Length];

			ENCRYPT_SIG.CopyTo(encodedData, 0);
			encryptedData.CopyTo(encodedData, ENCRYPT_SIG.Length);

			return encodedData;
		}

		public static bool Decode(string a_sPath)
		{
			byte[] encryptedData = File.ReadAllBytes(a_sPath);

			if (!IsEncrypted(encryptedData))
			{
				return false;
			}

			File.WriteAllBytes(a_sPath, Decode(encryptedData));

			return true;
		}

		public static byte[] Decode(byte[] a_Data)
		{
			// Data without the signature is returned unchanged rather than decrypted.
			if (!IsEncrypted(a_Data))
			{
				return a_Data;
			}

			if (string.IsNullOrEmpty(Encryption.PersistDataPath))
			{
				Encryption.PersistDataPath = OS.GetStableFilesDirectory(false);
			}

			byte[] encodedData = new byte[a_Data.Length - ENCRYPT_SIG.Length];
			Array.Copy(a_Data, ENCRYPT_SIG.Length, encodedData, 0, encodedData.Length);

			byte[] decodedData = Encryption.Decode(encodedData, Encryption.KeyType.Stable);
			return decodedData;
		}

		public static bool IsEncrypted(byte[] a_Data)
		{
			// Null, or anything shorter than the signature, counts as not encrypted.
			if (a_Data == null || a_Data.Length < ENCRYPT_SIG.Length)
			{
				return false;
			}

			for (int nIdx = 0; nIdx < ENCRYPT_SIG.Length; nIdx++)
			{
				if (a_Data[nIdx] != ENCRYPT_SIG[nIdx])
				{
					return false;
				}
			}

			return true;
		}
	}
}
