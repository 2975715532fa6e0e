/*
 * Turns objects into save-file bytes and back. Serialize writes JSON with Newtonsoft, then
 * optionally encodes it with SecureFile and then compresses it behind a "COMP" header. Deserialize
 * undoes these steps in reverse order: it decompresses only when the header is present, decodes
 * only when SecureFile reports the data as encrypted, and then parses the JSON. On reading, type
 * names go through the nested binder. Failures are logged and returned as null or false, and the
 * write paths also pass the error text to an optional OnFailed callback.
 */
using System;
using System.IO;
using System.Text;

using Ionic.Zlib;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

using Platform.Logging;

public class PersistSerializer
{
	private const string SUBSYSTEM = "PersistSerializer";

	// The type names in saved data are the game's own classes (the saved objects) and the byte
	// arrays of the key-value store; a name of any other type is not resolved and the load fails.
	private class PersistTypeBinder : ISerializationBinder
	{
		/// <summary>
		/// Only used for writing names; reading goes through the restricted BindToType below.
		/// </summary>
		private static readonly DefaultSerializationBinder DefaultBinder = new DefaultSerializationBinder();

		public Type BindToType(string assemblyName, string typeName)
		{
			Type type = null;
			// byte[] is matched by full name alone, whatever assembly name the data carries.
			if (typeName == typeof(byte[]).FullName)
			{
				type = typeof(byte[]);
			}
			else if (assemblyName == typeof(PersistSerializer).Assembly.GetName().Name && typeName.IndexOf('[') < 0)
			{
				// The '[' check rejects generic and array names. Assembly.GetType returns null for
				// unknown names, which leads to the throw below.
				type = typeof(PersistSerializer).Assembly.GetType(typeName);
			}

			if (type == null)
				throw new JsonSerializationException(string.Format("Type {0}, {1} is not a type of saved data.", typeName, assemblyName));

			return type;
		}

		public void BindToName(Type serializedType, out string assemblyName, out string typeName)
		{
			DefaultBinder.BindToName(serializedType, out assemblyName, out typeName);
		}
	}

	/// <summary>
	/// Static and shared by every instance. With ReferenceLoopHandling.Ignore, a self-referencing
	/// member is skipped instead of causing an exception.
	/// </summary>
	private static JsonSerializerSettings JSerializerSettings = new JsonSerializerSettings()
	{
		ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
		TypeNameHandling = TypeNameHandling.Auto,
		SerializationBinder = new PersistTypeBinder()
	};
	/// <summary>
	/// A per-instance serializer built from the same settings, used for the JObject conversions.
	/// </summary>
	private JsonSerializer JSerializer = JsonSerializer.Create(JSerializerSettings);

	// COMP section signature
	private static readonly byte[] COMP_SIG = new byte[] { 0x43, 0x4F, 0x4D, 0x50 };	// "COMP"

	// COMP offsets
	private static readonly int COMP_SIG_OFFSET     = 0;
	private static readonly int COMP_DATA_LEN_OFFSET= COMP_SIG.Length;				// uint (4-bytes)
	/// <summary>
	/// The header is 8 bytes: the 4-byte signature followed by the 4-byte uncompressed length.
	/// </summary>
	private static readonly int COMP_HEADER_LEN     = COMP_SIG.Length + 4;

	private bool m_enableCompression;
	private bool m_enableEncryption;
	private bool m_prettyPrint;

	public PersistSerializer(bool a_compress, bool a_encrypt)
	{
		m_enableCompression = a_compress;
		m_enableEncryption = a_encrypt;
		// Indented output is used only when the bytes are stored as plain text.
		m_prettyPrint = !m_enableCompression && !m_enableEncryption;
	}

	public string GetFullPath(string a_filename)
	{
		return Path.Combine(OS.GetStableFilesDirectory(false), string.Format("{0}.json", a_filename));
	}

	public bool SerializeToFile(string a_filename, object a_obj, Action<object, string> OnFailed = null)
	{
		byte[] bytes = Serialize(a_obj, OnFailed);
		// A null result means Serialize has already logged the error and called OnFailed.
		if (bytes == null || bytes.Length == 0)
			return false;

		try
		{
			// Replaces any existing file at that path.
			File.WriteAllBytes(GetFullPath(a_filename), bytes);
		}
		catch (Exception ex)
		{
			string error = string.Format("Failed to write serialized {0} data to the file {1}: {2}: {3}",
										 a_obj.GetType().Name, a_filename, ex.GetType().Name, ex.Message);
			Logger.LogError(SUBSYSTEM, error);

			if (OnFailed != null)
				OnFailed(a_obj, error);

			return false;
		}

		return true;
	}

	public string SerializeToString(object a_obj, Action<object, string> OnFailed = null)
	{
		Formatting jsonFormat;
		if (m_prettyPrint)
			jsonFormat = Formatting.Indented;
		else
			jsonFormat = Formatting.None;

		string jsonText;
		try
		{
			jsonText = JsonConvert.SerializeObject(a_obj, jsonFormat, JSerializerSettings);
		}
		catch (Exception ex)
		{
			string error = string.Format("Failed to serialize type {0} to json: {1}: {2}", a_obj.GetType().Name, ex.GetType().Name, ex.Message);
			Logger.LogError(SUBSYSTEM, error);

			if (OnFailed != null)
				OnFailed(a_obj, error);

			jsonText = null;
		}

		return jsonText;
	}

	public JObject SerializeToJObject(object a_obj, Action<object, string> OnFailed = null)
	{
		JObject jObj;
		try
		{
			jObj = JObject.FromObject(a_obj, JSerializer);
		}
		catch (Exception ex)
		{
			string error = string.Format("Failed to serialize type {0} from json: {1}: {2}", a_obj.GetType().Name, ex.GetType().Name, ex.Message);
			Logger.LogError(SUBSYSTEM, error);

			if (OnFailed != null)
				OnFailed(a_obj, error);

			jObj = null;
		}

		return jObj;
	}

	public byte[] Serialize(object a_obj, Action<object, string> OnFailed = null)
	{
		// A null object returns null without logging and without calling OnFailed.
		if (a_obj == null)
			return null;

		string jsonText = SerializeToString(a_obj, OnFailed);
		if (string.IsNullOrEmpty(jsonText))
			return null;

		byte[] data = null;
		try
		{
			data = Encoding.UTF8.GetBytes(jsonText);

			if (m_enableEncryption)
			{
				// Encoding happens before compression, so Deserialize must decompress first and
				// decode second.
				data = Platform.Security.SecureFile.Encode(data);
			}

			if (m_enableCompression)
			{
				data = Compress(data);
			}
		}
		catch (Exception ex)
		{
			string error = string.Format("Failed to convert {0} json string to byte[]: {1}: {2}", a_obj.GetType().Name, ex.GetType().Name, ex.Message);
			Logger.LogError(SUBSYSTEM, error);

			if (OnFailed != null)
				OnFailed(a_obj, error);

			data = null;
		}

		return data;
	}

	/// <summary>
	/// Any exception, including a missing file, yields null without a log entry from this method.
	/// </summary>
	public T DeserializeFile<T>(string a_filename) where T : class
	{
		T obj;
		try
		{
			obj = Deserialize<T>(File.ReadAllBytes(GetFullPath(a_filename)));
		}
		catch
		{
			obj = null;
		}
		return obj;
	}

	public T DeserializeJObject<T>(JObject a_obj) where T : class
	{
		T obj;
		try
		{
			obj = a_obj.ToObject<T>(JSerializer);
		}
		catch
		{
			obj = null;
		}
		return obj;
	}

	public T DeserializeString<T>(string a_jsonText) where T : class
	{
		T obj;
		try
		{
			obj = JsonConvert.DeserializeObject<T>(a_jsonText, JSerializerSettings);
		}
		catch (Exception ex)
		{
			Logger.LogError(SUBSYSTEM, "Failed to convert json text to type " + typeof(T).Name + ": " + ex.ToString());
			obj = null;
		}
		return obj;
	}

	public T Deserialize<T>(byte[] a_data) where T : class
	{
		// Input without the COMP header comes back unchanged, so uncompressed files also load. If
		// decompression fails, the still-compressed bytes come back and later fail to parse.
		a_data = Decompress(a_data);
		if (a_data == null)
		{
			return null;
		}

		// Whether to decode depends only on the data itself, not on this instance's encryption
		// flag.
		if (Platform.Security.SecureFile.IsEncrypted(a_data))
		{
			a_data = Platform.Security.SecureFile.Decode(a_data);
			if (a_data == null || a_data.Length == 0)
				return null;
		}

		T obj;

		try
		{
			// DeserializeString catches and logs its own parse errors, so a parse failure returns
			// null from there.
			obj = DeserializeString<T>(Encoding.UTF8.GetString(a_data));
		}
		catch (Exception ex)
		{
			Logger.LogError(SUBSYSTEM, "Failed to convert json text to type " + typeof(T).Name + ": " + ex.ToString());
			obj = null;
		}

		return obj;
	}

	private byte[] Compress(byte[] a_data)
	{
		if (a_data == null || a_data.Length == 0)
			return null;

		try
		{
			// For example, 1000 JSON bytes that zlib shrinks to 300 give a 308-byte result:
			// "COMP", then 1000 written in BitConverter's machine byte order, then the 300 zlib
			// bytes.
			int uncompressedLen = a_data.Length;
			int compressedLen;
			byte[] header;

			using (MemoryStream outStream = new MemoryStream())
			{
				// leaveOpen is true so outStream stays usable after the zlib stream is disposed.
				// That disposal flushes the final compressed bytes, so the length is read only
				// afterwards.
				using (ZlibStream zlibWrap = new ZlibStream(outStream, CompressionMode.Compress, true))
				{
					zlibWrap.Write(a_data, 0, uncompressedLen);
				}

				compressedLen = (int)outStream.Length;
				// Rewinds so the Read below copies the compressed bytes from their start.
				outStream.Seek(0, SeekOrigin.Begin);

				header = new byte[COMP_HEADER_LEN];
				Array.Copy(COMP_SIG, 0, header, COMP_SIG_OFFSET, COMP_SIG.Length);
				Array.Copy(BitConverter.GetBytes(uncompressedLen), 0, header, COMP_DATA_LEN_OFFSET, sizeof(int));

				a_data = new byte[compressedLen + header.Length];
				Array.Copy(header, 0, a_data, 0, header.Length);

				outStream.Read(a_data, COMP_HEADER_LEN, compressedLen);
			}

			return a_data;
		}
		catch (Exception ex)
		{
			Logger.LogError(SUBSYSTEM, "Failed to compress data: " + ex.ToString());
			return null;
		}
	}

	private byte[] Decompress(byte[] a_data)
	{
		// Plain input shorter than 8 bytes is also logged here as an error, but it is still
		// returned unchanged.
		if (a_data == null || a_data.Length < COMP_HEADER_LEN)
		{
			Logger.LogError(SUBSYSTEM, "Input data is too small to be compressed data.");
			return a_data;
		}

		for(int i=0; i<COMP_SIG.Length; i++)
		{
			if (a_data[i] != COMP_SIG[i])
				return a_data;
		}

		try
		{
			int compLen = a_data.Length - COMP_HEADER_LEN;
			// The stored length sizes the output buffer. It must match what Compress wrote,
			// including byte order.
			int incompLen = BitConverter.ToInt32(a_data, COMP_DATA_LEN_OFFSET);
			int decompLen = 0;

			using (MemoryStream inStream = new MemoryStream())
			{
				inStream.Write(a_data, COMP_HEADER_LEN, compLen);
				inStream.Seek(0, SeekOrigin.Begin);

				using (ZlibStream zlibWrap = new ZlibStream(inStream, CompressionMode.Decompress, true))
				{
					byte[] decompData = new byte[incompLen];
					// Uses a single Read call, and success requires exactly the stored number of
					// bytes. A short read is treated as a failure.
					decompLen = zlibWrap.Read(decompData, 0, incompLen);

					if (decompLen == incompLen)
					{
						// Success!
						return decompData;
					}
				}
			}

			Logger.LogError(SUBSYSTEM, string.Format("Failed to decompress data, expected {0} bytes, decoded {1} bytes.", incompLen, decompLen));
			// On a length mismatch the caller gets back the original compressed input.
			return a_data;
		}
		catch (Exception ex)
		{
			Logger.LogError(SUBSYSTEM, "Caught exception while decompressing data: " + ex.ToString());
			return a_data;
		}
	}
}
