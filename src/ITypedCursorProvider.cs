/// <summary>
/// Cursor provider whose GetEnumerator returns a typed, flushable cursor over T.
/// </summary>
internal interface ITypedCursorProvider<T> : ICursorProvider
{
   ITypedCursor<T> GetEnumerator();
}
