using ImageResolver.BusinessLogic.PackageExtractor.Strategies.Rpm.RpmPackage.Types;

namespace ImageResolver.BusinessLogic.PackageExtractor.Strategies.Rpm.RpmPackage;

// Reads an rpm header blob as the rpm database stores it: the index length and data length (big-endian),
// the index entries, then the data store they point into.
public static class RpmPackageParser
{
    private const int HeaderPreambleSize = 8;

    public static PackageInfo? GetPackageInfo(byte[] blob)
    {
        if (blob.Length < HeaderPreambleSize)
        {
            return null;
        }

        var indexLength = blob.ReadInt32Be(0);
        var dataLength = blob.ReadInt32Be(4);
        var dataStart = HeaderPreambleSize + (long)indexLength * Consts.EntryInfoSize;
        if (indexLength <= 0 || dataLength < 0 || dataStart + dataLength > blob.Length)
        {
            throw new RpmParserException($"Invalid rpm header: {indexLength} entries and {dataLength} data bytes in {blob.Length} bytes");
        }

        var packageInfo = new PackageInfo();
        foreach (var entry in ReadEntries(blob, indexLength, dataStart, dataLength))
        {
            switch ((RpmTag)entry.Info.Tag)
            {
                case RpmTag.Name: packageInfo.Name = ReadString(entry); break;
                case RpmTag.Version: packageInfo.Version = ReadString(entry); break;
                case RpmTag.Release: packageInfo.Release = ReadString(entry); break;
                case RpmTag.Arch: packageInfo.Arch = ReadString(entry); break;
                case RpmTag.Epoch: packageInfo.Epoch = entry.Data.ReadInt32Be(0); break;
                case RpmTag.Size: packageInfo.Size = entry.Data.ReadInt32Be(0); break;
            }
        }

        return packageInfo.Name is null ? null : packageInfo;
    }

    private static IEnumerable<IndexEntry> ReadEntries(byte[] blob, int indexLength, long dataStart, int dataLength)
    {
        for (var i = 0; i < indexLength; i++)
        {
            var position = HeaderPreambleSize + i * Consts.EntryInfoSize;
            var info = new EntryInfo
            {
                Tag = blob.ReadInt32Be(position),
                Type = blob.ReadUInt32Be(position + 4),
                Offset = blob.ReadInt32Be(position + 8),
                Count = blob.ReadUInt32Be(position + 12)
            };
            if (!Enum.IsDefined(typeof(RpmTag), info.Tag))
            {
                continue;
            }

            var start = (int)dataStart + info.Offset;
            var length = info.Offset < 0 || info.Offset >= dataLength ? -1 : (RpmType)info.Type switch
            {
                RpmType.String => Array.IndexOf(blob, (byte)0, start, dataLength - info.Offset) - start,
                RpmType.Int32 => 4 * (int)info.Count,
                _ => -1
            };
            if (length < 0 || info.Offset + length > dataLength)
            {
                throw new RpmParserException($"Invalid rpm header entry: tag {info.Tag}, type {info.Type}, offset {info.Offset}");
            }

            yield return new IndexEntry { Info = info, Length = length, Data = blob.GetData(start, start + length) };
        }
    }

    private static string ReadString(IndexEntry entry) => System.Text.Encoding.UTF8.GetString(entry.Data);
}
