using System;

/// <summary>
/// The package reference.
/// </summary>
public struct PackageRef
{
    /// <summary>
    /// The downloaded file's path.
    /// </summary>
    public readonly string FilePath;

    /// <summary>
    /// The address it was downloaded from.
    /// </summary>
    public readonly string Url;

    /// <summary>
    /// How the download ended.
    /// </summary>
    public readonly ResultState Result;

    /// <summary>
    /// Initializes a new instance of the <see cref="PackageRef"/> struct.
    /// </summary>
    /// <param name="filePath">
    /// The downloaded file's path.
    /// </param>
    /// <param name="url">
    /// The address it was downloaded from.
    /// </param>
    /// <param name="result">
    /// How the download ended.
    /// </param>
    public PackageRef(string filePath, string url, ResultState result)
        : this()
    {
        this.FilePath = filePath;
        this.Url = url;
        this.Result = result;
    }

    /// <summary>
    /// The to string.
    /// </summary>
    /// <returns>
    /// The <see cref="string"/>.
    /// </returns>
    public override string ToString()
    {
        return string.Format(ResourceStrings.Get(-2135208579), this.FilePath, this.Url, this.Result);
    }
}
