/*
 * Defines the manifest records and their binary form: a little-endian Int32 count followed by that
 * many entries, read back in the same order. The list classes handle this framing while each entry
 * writes and reads its own fields. The same field names serve as keys when AssetManifest
 * deserializes the JSON variant.
 */
using System.Collections.Generic;
using System.IO;

// Asset manifest file is serialized to this class and saved as json
[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
public class AMEntry {
	public int id;
	public string ap;

	public void Write(BinaryWriter a_binaryWriter) {
		a_binaryWriter.Write(id);
		// BinaryWriter writes the string with a 7-bit encoded length prefix followed by UTF-8
		// bytes, the layout ReadString expects in FromStream.
		a_binaryWriter.Write(ap);
	}

	public static AMEntry FromStream(BinaryReader a_binaryReader) {
		AMEntry amEntry = new AMEntry();
		amEntry.id = a_binaryReader.ReadInt32();
		amEntry.ap = a_binaryReader.ReadString();
		return amEntry;
	}
}

[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
public class AMList {
	public List< AMEntry > items = new List< AMEntry >();

	public byte[] ToByteArray() {
		MemoryStream memory = new MemoryStream();
		BinaryWriter writer = new BinaryWriter(memory);

		writer.Write(items.Count);
		for (int i = 0; i < items.Count; ++i) {
			items[i].Write(writer);
		}
		writer.Flush();

		memory.Flush();
		return memory.ToArray();
	}

	public static AMList FromByteArray(byte[] a_bytes) {
		// Fewer than four bytes cannot hold the count, so null is returned, which
		// AssetManifest.Load logs as a failed load; a count larger than the data makes ReadInt32
		// or ReadString throw EndOfStreamException.
		if (a_bytes == null || a_bytes.Length < sizeof(int)) {
			return null;
		}

		AMList amList = new AMList();
		MemoryStream memory = new MemoryStream(a_bytes);
		BinaryReader reader = new BinaryReader(memory);

		int count = reader.ReadInt32();
		amList.items = new List<AMEntry>(count);
		for (int i = 0; i < count; ++i) {
			amList.items.Add(AMEntry.FromStream(reader));
		}

		return amList;
	}
}

[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
public class AMRefEntry {
	public int refID;
	public int id;

	public AMRefEntry() { }
	public AMRefEntry( KeyValuePair< int, int > a_pPair ) { refID = a_pPair.Key; id = a_pPair.Value; }

	/// <summary>
	/// Each ref entry takes a fixed eight bytes, so a list of n refs is 4 + 8n bytes; three refs
	/// give 28.
	/// </summary>
	public void Write(BinaryWriter a_binaryWriter) {
		a_binaryWriter.Write(refID);
		a_binaryWriter.Write(id);
	}

	public static AMRefEntry FromStream(BinaryReader a_binaryReader) {
		AMRefEntry amRefEntry = new AMRefEntry();
		amRefEntry.refID = a_binaryReader.ReadInt32();
		amRefEntry.id = a_binaryReader.ReadInt32();
		return amRefEntry;
	}
}

[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
public class AMRefList {
	public List< AMRefEntry > items = new List< AMRefEntry >();

	public byte[] ToByteArray()
	{
		MemoryStream memory = new MemoryStream();
		BinaryWriter writer = new BinaryWriter(memory);

		writer.Write(items.Count);
		for (int i = 0; i < items.Count; ++i) {
			items[i].Write(writer);
		}
		writer.Flush();

		memory.Flush();
		return memory.ToArray();
	}

	public static AMRefList FromByteArray(byte[] a_bytes) {
		if (a_bytes == null || a_bytes.Length < sizeof(int)) {
			return null;
		}

		AMRefList amRefList = new AMRefList();
		MemoryStream memory = new MemoryStream(a_bytes);
		BinaryReader reader = new BinaryReader(memory);

		int count = reader.ReadInt32();
		amRefList.items = new List<AMRefEntry>(count);
		for (int i = 0; i < count; ++i) {
			amRefList.items.Add(AMRefEntry.FromStream(reader));
		}

		return amRefList;
	}
}
