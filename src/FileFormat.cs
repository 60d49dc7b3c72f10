using System;
using System.Text;

public static class FileFormat
{
    private static readonly string[] units = { "B", "KB", "MB", "GB", "TB" };

    /// <summary>
    /// A byte count in the largest unit that keeps it at 1 or more, e.g. 1536 gives "1.5 KB".
    /// </summary>
    public static string FormatByteSize(long bytes)
    {
        double size = bytes;
        var unit = 0;
        while (Math.Abs(size) >= 1024 && unit < units.Length - 1)
        {
            size /= 1024;
            unit++;
        }

        return size.ToString("0.##") + " " + units[unit];
    }

    /// <summary>
    /// UTF-8 text; a leading byte order mark is dropped.
    /// </summary>
    public static string DecodeUtf8(byte[] data)
    {
        var preamble = Encoding.UTF8.GetPreamble();
        var start = data.Length >= preamble.Length
                    && data[0] == preamble[0]
                    && data[1] == preamble[1]
                    && data[2] == preamble[2]
                        ? preamble.Length
                        : 0;
        return Encoding.UTF8.GetString(data, start, data.Length - start);
    }
}
