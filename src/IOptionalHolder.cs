/// <summary>
/// Holds an optional FileRecord, read with GetValue and replaced with SetValue.
/// </summary>
public interface IOptionalHolder
{
   FileRecord? GetValue();

   void SetValue(FileRecord? value);
}
