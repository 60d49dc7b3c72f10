/// <summary>
/// Where the single-instance handles are named: in this user session only, or machine-wide.
/// </summary>
public enum ConnectionType
{
	Local,
	Global
}
