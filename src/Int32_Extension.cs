/// <summary>
/// Int32 extension.
/// </summary>
public static class Int32_Extension
{
    /// <summary>
    /// Copier -- Puts the int back into an array at the offset.
    /// </summary>
    public static void CopyToBytes(this int a_source, byte[] a_dest, int a_offset)
    {
        // Little-endian: the lowest byte goes to a_offset. 0x01020304 is written as 04 03 02 01.
        a_dest[a_offset + 3] = (byte)(a_source >> 24);
        a_dest[a_offset + 2] = (byte)(a_source >> 16);
        a_dest[a_offset + 1] = (byte)(a_source >>  8);
        a_dest[a_offset  ] =   (byte)(a_source);
    } // CopyToBytes()


    /// <summary>
    /// Copier -- gets an integer at the given array offset.
    /// </summary>
    public static int IntAtOffset(this byte[] a_source, int a_offset)
    {
        // Reads the same little-endian layout that CopyToBytes writes; four bytes from a_offset
        // must exist.
        int i = a_source[a_offset];
        i += (a_source[a_offset + 1] << 8);
        i += (a_source[a_offset + 2] << 16);
        // The top byte shifted by 24 sets the sign bit, so bytes FF FF FF FF read back as -1.
        i += (a_source[a_offset + 3] << 24);
        return i;
    } // IntAtOffset()
} // Int32_Extension
