namespace Localizations
{
    /// <summary>
    /// Web addresses shown on the sign-in screen.
    /// </summary>
    internal static class General
    {
        public static string UrlRegister
        {
            get { return "https://account.example.com/register"; }
        }

        public static string UrlResetPassword
        {
            get { return "https://account.example.com/reset-password"; }
        }
    }
}
