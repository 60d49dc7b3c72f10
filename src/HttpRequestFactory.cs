/*
 * Builds HttpWebRequest objects; a non-HTTP address makes the cast throw.
 */
using System.Net;

public static class HttpRequestFactory
{
    public static HttpWebRequest CreateRequest(string url)
    {
        return (HttpWebRequest)WebRequest.Create(url);
    }
}
