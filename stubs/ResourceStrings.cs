// Stand-in for the runtime that hides the program's own strings. The texts stay hidden: each id
// gives a stable opaque token ("s" + the id's digits for a negative id, "p" + the digits otherwise),
// distinct per id and usable as a file name and as an XML element name.
using System.Globalization;

public static class ResourceStrings
{
    public static string Get(int id)
    {
        return id < 0
                   ? "s" + (-(long)id).ToString(CultureInfo.InvariantCulture)
                   : "p" + id.ToString(CultureInfo.InvariantCulture);
    }
}
