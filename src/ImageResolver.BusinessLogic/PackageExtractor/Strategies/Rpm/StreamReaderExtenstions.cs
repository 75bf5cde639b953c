/*
 * Extension methods that decode fixed-width integers at a byte offset in either byte order, plus a
 * range copy. Each reader copies the bytes into a small buffer and decodes them with
 * BinaryPrimitives, so an offset past the end throws from Array.Copy.
 */
using System.Buffers.Binary;

namespace ImageResolver.BusinessLogic.PackageExtractor.Strategies.Rpm;

public static class StreamReaderExtenstions
{
    public static uint ReadUInt32Le(this byte[] data, long offset)
    {
        var bytes = new byte[4];
        Array.Copy(data, offset, bytes, 0, 4);
        return BinaryPrimitives.ReadUInt32LittleEndian(bytes);
    }

    /// <summary>
    /// Returns the 16-bit value widened to uint, so results range from 0 to 65535.
    /// </summary>
    public static uint ReadUint16Le(this byte[] data, long offset)
    {
        var bytes = new byte[2];
        Array.Copy(data, offset, bytes, 0, 2);
        return BinaryPrimitives.ReadUInt16LittleEndian(bytes);
    }

    /// <summary>
    /// The value is sign-extended into an int, so the bytes FF FF read as -1.
    /// </summary>
    public static int ReadInt16Le(this byte[] data, long offset)
    {
        var bytes = new byte[2];
        Array.Copy(data, offset, bytes, 0, 2);
        return BinaryPrimitives.ReadInt16LittleEndian(bytes);
    }
    /// <summary>
    /// Big-endian order: the bytes 00 00 01 00 read as 256.
    /// </summary>
    public static int ReadInt32Be(this byte[] data, long offset)
    {
        var bytes = new byte[4];
        Array.Copy(data, offset, bytes, 0, 4);
        return BinaryPrimitives.ReadInt32BigEndian(bytes);
    }

    public static uint ReadUInt32Be(this byte[] data, long offset)
    {
        var bytes = new byte[4];
        Array.Copy(data, offset, bytes, 0, 4);
        return BinaryPrimitives.ReadUInt32BigEndian(bytes);
    }

    /// <summary>
    /// Copies the range from `from` up to `to`, excluding `to`; a zero or negative length returns
    /// an empty array.
    /// </summary>
    public static byte[] GetData(this byte[] data, long from, long to)
    {
        var size = to - from;

        if (size <= 0) return Array.Empty<byte>();

        var bytes = new byte[size];

        //Otherwise this is likley a corrupt file, exit early
        if (from + size > data.Length)
        {
            // For example, with 10 bytes of data, from 8 and to 12 gives a size of 4, which runs
            // past the end, so four zero bytes are returned instead of an exception.
            return bytes;
        }

        Array.Copy(data, from, bytes, 0, size);
        return bytes;
    }
}
