/// <summary>
/// Flushable cursor that hides CurrentObject with a version returning T.
/// </summary>
internal interface ITypedCursor<T> : IFlushable, ICursor
{
   new T CurrentObject();
}
