/// <summary>
/// Byte-backed outcome of an operation: failed, succeeded or cancelled.
/// </summary>
public enum ResultState : byte
{
   Failed = 0,
   Success = 1,
   Cancelled = 2
}
