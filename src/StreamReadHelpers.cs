/*
 * Reads bytes and integers from a Stream and throws when the stream ends early, rather than
 * returning -1 or a short result.
 */
using System.IO;

internal static class StreamReadHelpers
{
    internal static byte ReadSingleByte(Stream stream)
    {
        var value = stream.ReadByte();
        if (value == -1)
        {
            throw new IOException("Reached the end of stream");
        }

        return (byte)value;
    }

    internal static byte[] ReadExactBytes(Stream stream, int count)
    {
        var bytes = new byte[count];
        var offset = 0;
        while (offset < count)
        {
            // Stream.Read may return fewer bytes than requested, so the loop keeps reading until
            // count bytes have arrived. A result of zero means the stream has ended.
            var read = stream.Read(bytes, offset, count - offset);
            if (read == 0)
            {
                throw new EndOfStreamException(
                    string.Format("Expected {0} more byte{1}", count - offset, (count - offset != 1) ? "s" : string.Empty));
            }

            offset += read;
        }

        return bytes;
    }

    internal static int Read7BitEncodedInt(Stream stream)
    {
        var value = 0;
        for (var i = 0; i < 5; i++)
        {
            var next = stream.ReadByte();
            if (next == -1)
            {
                throw new EndOfStreamException();
            }

            // Seven-bit groups are combined most-significant first, so the bytes 0x81 0x00 give (1
            // << 7) | 0 = 128. At most five bytes are read, and if the fifth still has its high
            // bit set, the method throws.
            value = (value << 7) | (next & 127);
            if ((next & 128) == 0)
            {
                return value;
            }
        }

        throw new IOException("Invalid format");
    }
}
