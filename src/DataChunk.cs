/*
 * Holds a byte array slice, given by offset and length, with a timestamp.
 */
using System;

internal sealed class DataChunk
{
   public byte[] Data;

   public int Offset;

   public int Length;

   public DateTime Timestamp;
}
