/*
 * Holds an RSACryptoServiceProvider field, and each operation hands the instance and its arguments
 * to CipherEngine through SessionProvider. Encrypt and Decrypt pass the instance and the data and
 * cast the returned object to a byte array. The constructor passes both key strings, and Dispose
 * passes only the instance.
 */
using System;
using System.IO;
using System.Security.Cryptography;

internal sealed class RsaCipher : IDisposable
{
    private string primaryKey;

    private string secondaryKey;

    private RSACryptoServiceProvider provider;

    private bool isDisposed;

    public RsaCipher(string primaryKey, string secondaryKey)
    {
        this.Initialize(primaryKey, secondaryKey);
    }

    /// <summary>
    /// The cast throws InvalidCastException if the engine returns anything other than a byte array
    /// or null.
    /// </summary>
    public byte[] Decrypt(byte[] data)
    {
        object[] param = new object[2];
        param[0] = this;
        param[1] = data;
        return (byte[])SessionProvider.GetConnection().Invoke(SessionProvider.GetStream(), "", param);
    }

    public void Dispose()
    {
        object[] param = new object[1];
        param[0] = this;

        CipherEngine invoker = SessionProvider.GetConnection();
        Stream strm = SessionProvider.GetStream();
        string authKey = "]Y2%oTXhXn";
        object[] ars = param;
        invoker.Execute(strm, authKey, ars);
    }

    public byte[] Encrypt(byte[] data)
    {
        object[] param = new object[2];
        param[0] = this;
        param[1] = data;
        return (byte[])SessionProvider.GetConnection().Invoke(SessionProvider.GetStream(), "", param);
    }

    /// <summary>
    /// Called only from the constructor. The keys go in slots 1 and 2 after the instance, in the
    /// same order as the constructor's parameters.
    /// </summary>
    private void Initialize(string primaryKey, string secondaryKey)
    {
        object[] param = new object[3];
        param[0] = this;
        param[1] = primaryKey;
        param[2] = secondaryKey;

        CipherEngine invoker = SessionProvider.GetConnection();
        Stream strm = SessionProvider.GetStream();
        string authKey = "]Y2%oXLYo4";
        object[] ars = param;
        invoker.Execute(strm, authKey, ars);
    }
}
