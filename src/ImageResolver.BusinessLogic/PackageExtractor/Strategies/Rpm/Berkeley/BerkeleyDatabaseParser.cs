using ImageResolver.BusinessLogic.PackageExtractor.Strategies.Rpm.Berkeley.Types;

namespace ImageResolver.BusinessLogic.PackageExtractor.Strategies.Rpm.Berkeley;

// Reads the values of a Berkeley DB hash database (little-endian), as the older rpm Packages file is:
// every hash page holds key/value pairs, and the package headers lie off-page on chains of overflow pages.
public sealed class BerkeleyDatabaseParser : IBerkeleyDatabaseParser
{
    private const int MagicOffset = 12;
    private const int PageSizeOffset = 20;
    private const int NextPageOffset = 16;
    private const int EntriesOffset = 20;
    private const int HighFreeOffset = 22;
    private const int PageTypeOffset = 25;
    private const int OffPageNumberOffset = 4;
    private const int OffPageLengthOffset = 8;

    public List<byte[]> GetHashDbValues(byte[] dbData)
    {
        if (dbData.Length < Consts.DatabasePageHeaderSize || dbData.ReadUInt32Le(MagicOffset) != (uint)MagicNumberType.DbHash
            || dbData[PageTypeOffset] != (byte)DatabasePageType.HashMeta)
        {
            return null;
        }

        var pageSize = (int)dbData.ReadUInt32Le(PageSizeOffset);
        var values = new List<byte[]>();
        for (var page = 1L; (page + 1) * pageSize <= dbData.Length; page++)
        {
            var pageStart = page * pageSize;
            if (dbData[pageStart + PageTypeOffset] != (byte)DatabasePageType.Hash)
            {
                continue;
            }

            var entries = dbData.ReadUint16Le(pageStart + EntriesOffset);
            // Entries alternate key and value: the values stand at the odd indexes.
            for (var index = 1; index < entries; index += 2)
            {
                var itemStart = pageStart + dbData.ReadUint16Le(pageStart + Consts.DatabasePageHeaderSize + index * Consts.HashIndexEntrySize);
                if (dbData[itemStart] == (byte)HashPageType.OffPage)
                {
                    values.Add(ReadOverflowChain(dbData, pageSize, dbData.ReadUInt32Le(itemStart + OffPageNumberOffset), dbData.ReadUInt32Le(itemStart + OffPageLengthOffset)));
                }
            }
        }

        return values;
    }

    private static byte[] ReadOverflowChain(byte[] dbData, int pageSize, uint page, uint totalLength)
    {
        using var value = new MemoryStream((int)totalLength);
        while (page != 0 && value.Length < totalLength)
        {
            var pageStart = (long)page * pageSize;
            // A chain that leaves the file or meets another page type ends there; the header parser refuses what is cut short.
            if (pageStart + pageSize > dbData.Length || dbData[pageStart + PageTypeOffset] != (byte)DatabasePageType.Overflow)
            {
                break;
            }

            // On an overflow page the high-free-offset field holds the length of the data it carries.
            var length = Math.Min(dbData.ReadUint16Le(pageStart + HighFreeOffset), totalLength - value.Length);
            value.Write(dbData, (int)pageStart + Consts.DatabasePageHeaderSize, (int)length);
            page = dbData.ReadUInt32Le(pageStart + NextPageOffset);
        }

        return value.ToArray();
    }
}
