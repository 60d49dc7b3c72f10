/// <summary>
/// Source of untyped cursors, handed out by GetCursor as ICursor.
/// </summary>
internal interface ICursorProvider
{
   ICursor GetCursor();
}
