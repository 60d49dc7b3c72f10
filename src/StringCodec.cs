using System.Text;

public static class StringCodec
{
    /// <summary>
    /// UTF-8 without a byte order mark.
    /// </summary>
    public static byte[] GetBytes(string text)
    {
        return Encoding.UTF8.GetBytes(text);
    }
}
