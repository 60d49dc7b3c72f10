/// <summary>
/// Keeps one process-wide data folder path, which starts at the resource default. Any caller can
/// replace it through SetCurrentValue.
/// </summary>
internal static class StringSettings
{
	public static readonly string DefaultValue = ResourceKeys.DataFolder;
	private static string dataFolderPath = DefaultValue;

	public static string GetCurrentValue()
	{
		return dataFolderPath;
	}

	public static void SetCurrentValue(string path)
	{
		dataFolderPath = path;
	}
}
