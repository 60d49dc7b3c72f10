using System;
using System.Globalization;
using System.Linq;

/// <summary>
/// A dotted version number such as 1.2.0. Missing trailing parts count as zero when comparing, so
/// 1.2 equals 1.2.0 and default(ReleaseVersion) equals 0.
/// </summary>
public struct ReleaseVersion
{
    private readonly int[] parts;

    private ReleaseVersion(int[] parts)
    {
        this.parts = parts;
    }

    /// <summary>
    /// Throws on null, empty text, an empty part or a part that is not a non-negative number.
    /// </summary>
    public static ReleaseVersion Parse(string text)
    {
        if (text == null)
        {
            throw new ArgumentNullException("text");
        }

        return new ReleaseVersion(
            text.Trim()
                .Split('.')
                .Select(part => int.Parse(part, NumberStyles.None, CultureInfo.InvariantCulture))
                .ToArray());
    }

    public static bool operator ==(ReleaseVersion left, ReleaseVersion right)
    {
        return Compare(left, right) == 0;
    }

    public static bool operator !=(ReleaseVersion left, ReleaseVersion right)
    {
        return Compare(left, right) != 0;
    }

    public static bool operator <(ReleaseVersion left, ReleaseVersion right)
    {
        return Compare(left, right) < 0;
    }

    public static bool operator >(ReleaseVersion left, ReleaseVersion right)
    {
        return Compare(left, right) > 0;
    }

    public override bool Equals(object obj)
    {
        return obj is ReleaseVersion other && Compare(this, other) == 0;
    }

    /// <summary>
    /// Trailing zero parts are left out, so versions that compare equal hash alike.
    /// </summary>
    public override int GetHashCode()
    {
        int[] values = parts ?? new int[0];
        int length = values.Length;
        while (length > 0 && values[length - 1] == 0)
        {
            length--;
        }

        int hash = 17;
        for (int i = 0; i < length; i++)
        {
            hash = hash * 31 + values[i];
        }

        return hash;
    }

    /// <summary>
    /// The parts joined by dots, as Parse reads them; default(ReleaseVersion) gives "0".
    /// </summary>
    public override string ToString()
    {
        if (parts == null || parts.Length == 0)
        {
            return "0";
        }

        return string.Join(".", parts.Select(part => part.ToString(CultureInfo.InvariantCulture)));
    }

    private static int Compare(ReleaseVersion left, ReleaseVersion right)
    {
        int[] a = left.parts ?? new int[0];
        int[] b = right.parts ?? new int[0];
        for (int i = 0; i < Math.Max(a.Length, b.Length); i++)
        {
            int x = i < a.Length ? a[i] : 0;
            int y = i < b.Length ? b[i] : 0;
            if (x != y)
            {
                return x.CompareTo(y);
            }
        }

        return 0;
    }
}
