/// <summary>
/// Addresses of the social links on the home screen.
/// </summary>
internal static class Consts
{
    public const string SocialFacebook = "https://social.example.com/launcher";

    public const string SocialForums = "https://forum.example.com";

    public const string SocialTwitter = "https://microblog.example.com/launcher";

    public const string SocialYoutube = "https://video.example.com/launcher";
}
