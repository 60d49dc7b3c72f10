/*
 * Every member forwards its work to SessionProvider. It fetches the connection and stream, then
 * passes a fixed string identifier and an argument array that starts with this instance. The
 * constructor passes key and initVector through SetAesObject, so that call runs before any other
 * call on the instance. Encrypt, Decrypt and Verify use Invoke and cast its result to byte[],
 * string and bool. Dispose and SetAesObject use Execute and return nothing.
 */
using System;
using System.Security.Cryptography;

#pragma warning disable

internal sealed class RsaCipher2 : IDisposable
{
    private RSACryptoServiceProvider provider;

    private bool isDisposed;

    public RsaCipher2(string key, string initVector)
    {
        this.SetAesObject(key, initVector);
    }

    public void Dispose()
    {
        SessionProvider.GetConnection().Execute
        (
            SessionProvider.GetStream(),
            "]Y2%oTt.aQ", 
            new object[]
                {
                    this
                }
        );
    }

    public byte[] Encrypt(byte[] data)
    {
        return
        (byte[])
        SessionProvider.GetConnection().Invoke
        (
            SessionProvider.GetStream(),
            "]Y2%oUUdts", 
            new object[]
                {
                    this, 
                    data
                }
        );
    }

    public string Decrypt(byte[] data)
    {
        return
        (string)
        SessionProvider.GetConnection().Invoke
        (
            SessionProvider.GetStream(),
            "]Y2%oUUdrP", 
            new object[]
                {
                    this, 
                    data
                }
        );
    }

    public bool Verify(byte[] data, byte[] signature)
    {
        // The (bool) cast unboxes the result, so a null result throws rather than yielding false.
        return
        (bool)
        SessionProvider.GetConnection().Invoke
        (
            SessionProvider.GetStream(),
            "]Y2%oUq+(2", 
            new object[]
                {
                    this, 
                    data, 
                    signature
                }
        );
    }

    private void SetAesObject(String key, String initVector)
    {
        SessionProvider.GetConnection().Execute
        (
            SessionProvider.GetStream(),
            "]Y2%oTt.b!", 
            new object[]
                {
                    this, 
                    key, 
                    initVector
                }
        );
    }
}
