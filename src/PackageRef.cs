using System;

/// <summary>
/// The package reference.
/// </summary>
public struct PackageRef
{
    /// <summary>
    /// The title.
    /// </summary>
    public readonly string Title;

    /// <summary>
    /// The version.
    /// </summary>
    public readonly string Version;

    /// <summary>
    /// The source.
    /// </summary>
    public readonly ResultState Source;

    /// <summary>
    /// Initializes a new instance of the <see cref="PackageRef"/> struct.
    /// </summary>
    /// <param name="title">
    /// The title.
    /// </param>
    /// <param name="version">
    /// The version.
    /// </param>
    /// <param name="source">
    /// The source.
    /// </param>
    public PackageRef(string title, string version, ResultState source)
        : this()
    {
        this.Title = title;
        this.Version = version;
        this.Source = source;
    }

    /// <summary>
    /// The to string.
    /// </summary>
    /// <returns>
    /// The <see cref="string"/>.
    /// </returns>
    public override string ToString()
    {
        return string.Format(ResourceStrings.Get(-2135208579), this.Title, this.Version, this.Source);
    }
}
