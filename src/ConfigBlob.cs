using System;
using System.IO;

/// <summary>
/// The config blob.
/// </summary>
internal struct ConfigBlob
{
    /// <summary>
    /// The first part.
    /// </summary>
    public readonly string FirstPart;

    /// <summary>
    /// The second part.
    /// </summary>
    public readonly string SecondPart;

    /// <summary>
    /// Initializes a new instance of the <see cref="ConfigBlob"/> struct.
    /// </summary>
    /// <param name="firstPart">
    /// The first part.
    /// </param>
    /// <param name="secondPart">
    /// The second part.
    /// </param>
    private ConfigBlob(string firstPart, string secondPart)
    {
        this = default(ConfigBlob);
        var args = new object[3];
        args[0] = this;
        args[1] = firstPart;
        args[2] = secondPart;
        CipherEngine engine = SessionProvider.GetConnection();
        Stream stream = SessionProvider.GetStream();
        try
        {
            engine.Execute(stream, "]Y2%oN4HNL", args);
        }
        finally
        {
            this = (ConfigBlob)args[0];
        }
    }

    /// <summary>
    /// Serializes the value.
    /// </summary>
    /// <param name="value">
    /// The value.
    /// </param>
    /// <returns>
    /// The <see cref="byte[]"/>.
    /// </returns>
    public static byte[] Serialize(string value)
    {
        var args = new object[1];
        args[0] = value;
        return (byte[])SessionProvider.GetConnection().Invoke(SessionProvider.GetStream(), "", args);
    }

    /// <summary>
    /// Deserializes the data.
    /// </summary>
    /// <param name="data">
    /// The data.
    /// </param>
    /// <param name="key">
    /// The key.
    /// </param>
    /// <returns>
    /// The <see cref="Nullable"/>.
    /// </returns>
    public static ConfigBlob? Deserialize(byte[] data, string key)
    {
        var args = new object[2];
        args[0] = data;
        args[1] = key;
        return (ConfigBlob?)SessionProvider.GetConnection().Invoke(SessionProvider.GetStream(), "", args);
    }

    /// <summary>
    /// Gets the bytes.
    /// </summary>
    /// <returns>
    /// The <see cref="byte[]"/>.
    /// </returns>
    private byte[] ToBytes()
    {
        var args = new object[1];
        args[0] = this;
        CipherEngine engine = SessionProvider.GetConnection();
        Stream stream = SessionProvider.GetStream();
        try
        {
            return (byte[])engine.Invoke(stream, "", args);
        }
        finally
        {
            this = (ConfigBlob)args[0];
        }
    }
}
