using System.Xml.Linq;

public static class XElementExtensions
{
    /// <summary>
    /// The element's value, or defaultValue when the element is missing.
    /// </summary>
    public static string ToStringOrDefault(this XElement element, string defaultValue)
    {
        return element == null ? defaultValue : element.Value;
    }
}
