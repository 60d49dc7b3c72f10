// Stand-in for the runtime that ran the protected method bodies (RsaCipher, RsaCipher2, KeyProvider,
// ConfigBlob, TokenBundle, StoredItem, UserSettingsStore). Those bodies are not in the sources, so
// every call fails with a NotSupportedException.
using System;
using System.IO;

internal sealed class SessionCache
{
}

internal sealed class CipherEngine
{
    private const string Message =
        "The protected method bodies are not in the sources; this call cannot run.";

    public CipherEngine(SessionCache cache)
    {
    }

    public object Invoke(Stream stream, string key, object[] args)
    {
        throw new NotSupportedException(Message);
    }

    public void Execute(Stream stream, string key, object[] args)
    {
        throw new NotSupportedException(Message);
    }
}
