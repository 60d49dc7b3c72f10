/// <summary>
/// Byte-backed log levels, from Debug at 0 through Red at 4.
/// </summary>
internal enum LogLevel : byte
{
   Debug = 0,
   Info = 1,
   Important = 2,
   Error = 3,
   Red = 4
}
