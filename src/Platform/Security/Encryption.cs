using System;
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;

namespace Platform.Security
{
	/// <summary>
	/// Encrypts the game's saved values and files: AES-CBC followed by an HMAC-SHA256 tag, so data
	/// read under another key is refused (Decode gives null) instead of turning into noise. The
	/// Stable key follows PersistDataPath, the DeviceSpecific key the device id.
	/// </summary>
	public static class Encryption
	{
		public enum KeyType
		{
			Stable,
			DeviceSpecific
		}

		private const int IvSize = 16;
		private const int TagSize = 32;

		private static string s_deviceId;
		/// <summary>The encryption and MAC keys of each key source, derived once.</summary>
		private static readonly ConcurrentDictionary<string, byte[][]> s_keys = new ConcurrentDictionary<string, byte[][]>();

		public static string PersistDataPath { get; set; }

		public static Action<object> Log;

		public static byte[] Encode(byte[] a_data)
		{
			return Encode(a_data, KeyType.Stable);
		}

		/// <summary>
		/// Null gives null.
		/// </summary>
		public static byte[] Encode(byte[] a_data, KeyType a_keyType)
		{
			if (a_data == null)
			{
				return null;
			}
			byte[] encKey, macKey;
			GetKeys(a_keyType, out encKey, out macKey);
			using (Aes aes = Aes.Create())
			{
				aes.Key = encKey;
				aes.GenerateIV();
				byte[] cipher = aes.EncryptCbc(a_data, aes.IV);
				byte[] result = new byte[IvSize + cipher.Length + TagSize];
				aes.IV.CopyTo(result, 0);
				cipher.CopyTo(result, IvSize);
				HMACSHA256.HashData(macKey, new ReadOnlySpan<byte>(result, 0, IvSize + cipher.Length)).CopyTo(result, IvSize + cipher.Length);
				return result;
			}
		}

		/// <summary>
		/// Tries the Stable key, then the DeviceSpecific key.
		/// </summary>
		public static byte[] Decode(byte[] a_data)
		{
			return Decode(a_data, KeyType.Stable) ?? Decode(a_data, KeyType.DeviceSpecific);
		}

		/// <summary>
		/// Null when the data was not encoded under this key (or is damaged).
		/// </summary>
		public static byte[] Decode(byte[] a_data, KeyType a_keyType)
		{
			if (a_data == null || a_data.Length < IvSize + TagSize || (a_data.Length - IvSize - TagSize) % IvSize != 0)
			{
				return null;
			}
			byte[] encKey, macKey;
			GetKeys(a_keyType, out encKey, out macKey);
			int bodyLength = a_data.Length - TagSize;
			byte[] tag = HMACSHA256.HashData(macKey, new ReadOnlySpan<byte>(a_data, 0, bodyLength));
			if (!CryptographicOperations.FixedTimeEquals(tag, new ReadOnlySpan<byte>(a_data, bodyLength, TagSize)))
			{
				if (Log != null)
				{
					Log("Encryption: data not encoded under the " + a_keyType + " key");
				}
				return null;
			}
			using (Aes aes = Aes.Create())
			{
				aes.Key = encKey;
				return aes.DecryptCbc(new ReadOnlySpan<byte>(a_data, IvSize, bodyLength - IvSize), new ReadOnlySpan<byte>(a_data, 0, IvSize));
			}
		}

		private static void GetKeys(KeyType a_keyType, out byte[] a_encKey, out byte[] a_macKey)
		{
			string source;
			if (a_keyType == KeyType.Stable)
			{
				source = "Stable|" + (PersistDataPath ?? string.Empty);
			}
			else
			{
				if (s_deviceId == null)
				{
					s_deviceId = OS.GetDeviceId() ?? string.Empty;
				}
				source = "DeviceSpecific|" + s_deviceId;
			}
			byte[][] keys = s_keys.GetOrAdd(source, a_source =>
			{
				byte[] seed = SHA256.HashData(Encoding.UTF8.GetBytes(a_source));
				return new byte[][] { HMACSHA256.HashData(seed, Encoding.UTF8.GetBytes("enc")), HMACSHA256.HashData(seed, Encoding.UTF8.GetBytes("mac")) };
			});
			a_encKey = keys[0];
			a_macKey = keys[1];
		}
	}
}
