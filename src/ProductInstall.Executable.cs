/// <summary>
/// The part of ProductInstall that locates the game's executable.
/// </summary>
public partial class ProductInstall
{
    /// <summary>
    /// The executable in the folder the game's files are installed to; null when there is none.
    /// </summary>
    public string GetExecutablePath()
    {
        return ExecutableLocator.FindExecutable(GetGameDirectory());
    }
}
