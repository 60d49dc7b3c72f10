/*
 * Disposable indexed byte buffer with per-index read and update, commit and clone.
 */
using System;

internal interface IByteBuffer : IDisposable
{
   int GetLength();

   void ReadByteAt(int index, out byte value);

   void UpdateByteAt(int index, ref byte value);

   void Commit();

   IByteBuffer Clone();
}
