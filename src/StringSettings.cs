internal static class StringSettings
{
	public static readonly string DefaultValue = ResourceKeys.DataFolder;
	/// <summary>
	/// Shared by the whole process with no locking; the last call to SetCurrentValue wins.
	/// </summary>
	private static string lang = DefaultValue;

	public static string GetCurrentValue()
	{
		return lang;
	}

	public static void SetCurrentValue(string languageCode)
	{
		lang = languageCode;
	}
}
