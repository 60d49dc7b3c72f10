using Ionic.Zlib;

internal static class Adler32
{
    /// <summary>
    /// Continues the Adler-32 checksum adler over all of data; start from 1 for a fresh checksum.
    /// </summary>
    internal static int Update(int adler, byte[] data)
    {
        return (int)Adler.Adler32((uint)adler, data, 0, data.Length);
    }
}
