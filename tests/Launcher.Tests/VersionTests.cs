/*
 * Checks ReleaseVersion's text form and ordering. Parse trims spaces and round-trips with
 * ToString, and the default value prints as "0". Parts compare as numbers, with missing trailing
 * parts counted as zero. Null text or an empty part throws.
 */
using System;
using Xunit;

/// <summary>Version rules: dotted numbers that Parse reads back from ToString, ordered part by part.</summary>
public sealed class VersionTests
{
    public VersionTests()
    {
        TestEnvironment.Init();
    }

    [Fact]
    public void ParseAndToString_RoundTrip()
    {
        Assert.Equal("1.2.0", ReleaseVersion.Parse("1.2.0").ToString());
        Assert.Equal("10.0.3", ReleaseVersion.Parse(" 10.0.3 ").ToString());
        Assert.Equal("0", default(ReleaseVersion).ToString());
        // The default value survives a round trip through its text "0".
        Assert.Equal(default(ReleaseVersion), ReleaseVersion.Parse(default(ReleaseVersion).ToString()));
    }

    [Fact]
    public void Ordering_ComparesPartsAsNumbersAndMissingPartsAsZero()
    {
        // Parts compare as numbers: 2 < 10, although "1.2" sorts after "1.10" as text.
        Assert.True(ReleaseVersion.Parse("1.2") < ReleaseVersion.Parse("1.10"));
        Assert.True(ReleaseVersion.Parse("1.10") > ReleaseVersion.Parse("1.9.9"));
        // Equal values with different part counts must also hash alike, as the next line checks.
        Assert.True(ReleaseVersion.Parse("1.2") == ReleaseVersion.Parse("1.2.0"));
        Assert.Equal(ReleaseVersion.Parse("1.2").GetHashCode(), ReleaseVersion.Parse("1.2.0").GetHashCode());
        Assert.True(ReleaseVersion.Parse("1.2") != ReleaseVersion.Parse("1.2.1"));
        Assert.False(ReleaseVersion.Parse("2.0") < ReleaseVersion.Parse("1.10"));
    }

    [Fact]
    public void Parse_BadTextThrows()
    {
        Assert.Throws<ArgumentNullException>(() => ReleaseVersion.Parse(null));
        Assert.Throws<FormatException>(() => ReleaseVersion.Parse("1..2"));
    }
}
