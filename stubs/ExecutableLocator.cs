// Stand-in for the protected token decoder (ExecutableLocator.AntitamperDeserialize). It refuses
// every token: no key is made for it.
using System;

public static partial class ExecutableLocator
{
    public static FileRecord? AntitamperDeserialize(string data, string key, string password)
    {
        throw new NotSupportedException("The protected token decoder is not available.");
    }
}
