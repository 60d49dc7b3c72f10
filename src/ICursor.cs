/// <summary>
/// Untyped forward cursor that can move, return its current object, and rewind.
/// </summary>
internal interface ICursor
{
   bool MoveNext();

   object CurrentObject();

   void Rewind();
}
