// Stand-in for Community.Archives.Rpm (not served): reads an rpm archive (lead, signature and header, then the payload,
// a cpio archive in the "newc" format compressed with gzip, xz or zstd) and yields its regular files in order.
using System.IO.Compression;
using System.Text;
using SharpCompress.Compressors.Xz;
using ZstdSharp;

namespace Community.Archives.Rpm;

public sealed record ArchiveEntry(string Name, Stream Content);

public sealed class RpmArchiveReader(Stream rpm)
{
    private const int LeadSize = 96;
    private const int CpioHeaderSize = 110;
    private const string Trailer = "TRAILER!!!";

    public async IAsyncEnumerable<ArchiveEntry> GetEntriesAsync()
    {
        rpm.ReadExactly(new byte[LeadSize]);
        SkipHeader(alignToEight: true);
        SkipHeader(alignToEight: false);
        await using var payload = Decompress();
        var header = new byte[CpioHeaderSize];
        while (true)
        {
            payload.ReadExactly(header);
            if (!Encoding.ASCII.GetString(header, 0, 5).Equals("07070"))
                throw new InvalidDataException("The rpm payload is not a cpio archive");
            var mode = Field(header, 14);
            var size = Field(header, 54);
            var nameBytes = new byte[Field(header, 94)];
            payload.ReadExactly(nameBytes);
            Skip(payload, Padding(CpioHeaderSize + nameBytes.Length));
            var name = Encoding.UTF8.GetString(nameBytes).TrimEnd('\0');
            if (name == Trailer)
                yield break;

            var content = new EntryStream(payload, size);
            if ((mode & 0xF000) == 0x8000)
                yield return new ArchiveEntry(name, content);
            Skip(content, size);
            Skip(payload, Padding(size));
        }
    }

    private void SkipHeader(bool alignToEight)
    {
        var preamble = new byte[16];
        rpm.ReadExactly(preamble);
        var size = 16 * ReadInt32BigEndian(preamble, 8) + ReadInt32BigEndian(preamble, 12);
        if (alignToEight)
            size += (8 - (16 + size) % 8) % 8;
        Skip(rpm, size);
    }

    private Stream Decompress()
    {
        var magic = new byte[6];
        var read = rpm.Read(magic);
        rpm.Seek(-read, SeekOrigin.Current);
        return magic switch
        {
            [0x1F, 0x8B, ..] => new GZipStream(rpm, CompressionMode.Decompress, leaveOpen: true),
            [0xFD, 0x37, 0x7A, 0x58, 0x5A, 0x00] => new XZStream(rpm),
            [0x28, 0xB5, 0x2F, 0xFD, ..] => new DecompressionStream(rpm, leaveOpen: true),
            _ => rpm
        };
    }

    private static int ReadInt32BigEndian(byte[] data, int offset) => System.Buffers.Binary.BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(offset));

    private static long Field(byte[] header, int offset) => Convert.ToInt64(Encoding.ASCII.GetString(header, offset, 8), 16);

    private static int Padding(long length) => (int)((4 - length % 4) % 4);

    private static void Skip(Stream stream, long count)
    {
        var buffer = new byte[8192];
        for (int read; count > 0 && (read = stream.Read(buffer, 0, (int)Math.Min(buffer.Length, count))) > 0; count -= read)
        {
        }
    }

    // Reads at most the entry's length from the payload.
    private sealed class EntryStream(Stream payload, long length) : Stream
    {
        private readonly long _length = length;
        private long _remaining = length;

        public override int Read(byte[] buffer, int offset, int count) => Read(buffer.AsSpan(offset, count));

        public override int Read(Span<byte> buffer)
        {
            var read = _remaining <= 0 ? 0 : payload.Read(buffer[..(int)Math.Min(buffer.Length, _remaining)]);
            _remaining -= read;
            return read;
        }

        public override ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken cancellationToken = default) => ValueTask.FromResult(Read(buffer.Span));

        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => false;
        public override long Length => _length;
        public override long Position { get => _length - _remaining; set => throw new NotSupportedException(); }
        public override void Flush() { }
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
        public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
    }
}
