/// <summary>
/// Abstract source that yields one byte per ReadByte call.
/// </summary>
internal abstract class ByteSource
{
   public abstract byte ReadByte();
}
