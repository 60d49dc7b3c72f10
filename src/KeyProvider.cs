/*
 * Computes and holds a static installation identifier. InitializeKey gets base entropy strings
 * from CipherEngine, appends any extra strings, joins them, adds a resource suffix and hashes the
 * result through KeyHasher. GetKey throws until InitializeKey has run.
 */
using System;
using System.IO;
using System.Security.Cryptography;

internal sealed class KeyProvider
{
    private static string installationId;

    internal static string GetKey()
    {
        if (installationId == null)
        {
            throw new Exception(ResourceStrings.Get(-2135199088));
        }

        return installationId;
    }

    /// <summary>
    /// extraEntropy must not be null, and an empty array skips the copy. Example: base entropy {a,
    /// b} with extra {c} joins to abc before the suffix is added. Calling this again replaces the
    /// stored key.
    /// </summary>
    internal static void InitializeKey(string[] extraEntropy)
    {
        string[] entropy = GetInstallationEntropy();
        if (extraEntropy.Length > 0)
        {
            // concat extra entropy
            string[] newEntropy = new string[entropy.Length + extraEntropy.Length];
            entropy.CopyTo(newEntropy, 0);
            extraEntropy.CopyTo(newEntropy, entropy.Length);
            entropy = newEntropy;
        }

        installationId = KeyHasher.ComputeHash(string.Join(string.Empty, entropy)
                                               + ResourceStrings.Get(-2135199049));
    }

    /// <summary>
    /// Returns one resource string for any of the four Windows platform IDs and a second one for
    /// every other platform.
    /// </summary>
    private static string GetPlatformId()
    {
        PlatformID f = Environment.OSVersion.Platform;
        if (f == PlatformID.Win32NT || f == PlatformID.Win32S || f == PlatformID.Win32Windows || f == PlatformID.WinCE)
        {
            return ResourceStrings.Get(-2135199224);
        }

        return ResourceStrings.Get(-2135199206);
    }

    private static string[] GetInstallationEntropy()
    {
        return (string[])SessionProvider.GetConnection().Invoke(SessionProvider.GetStream(), "", null);
    }

    private static class KeyHasher
    {
        private static readonly HashAlgorithm algorithm;

        static KeyHasher()
        {
            CipherEngine invoker = SessionProvider.GetConnection();
            Stream strm = SessionProvider.GetStream();
            string authKey = "]Y2%oS@Q4Q";
            invoker.Execute(strm, authKey, null);
        }

        public static string ComputeHash(string input)
        {
            object[] param = new object[1];
            param[0] = input;
            return (string)SessionProvider.GetConnection().Invoke(SessionProvider.GetStream(), "", param);
        }
    }
}
