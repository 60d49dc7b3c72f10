/// <summary>
/// Transforms counted input bytes into an output buffer and reports position and length.
/// </summary>
internal interface IBlockStream
{
   int GetPosition();

   int GetLength();

   int TransformBlock(byte[] input, int inputOffset, int count, byte[] output, int outputOffset);
}
