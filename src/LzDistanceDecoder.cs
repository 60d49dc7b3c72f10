/*
 * Decodes back-reference distances from a stream, choosing by a one-byte code between a literal
 * value, a value relative to the position, a recent distance plus an offset, or a table lookup
 * keyed by one more byte. Each result is remembered in a ring of recent distances and in that
 * table. SetInput supplies the stream and resets both memories.
 */
using System;
using System.IO;

internal sealed class LzDistanceDecoder
{
    private Stream input;

    private int[] recentDistances;

    private int recentCount;

    private int recentIndex;

    private int[] distanceCache;

    private int cacheBuckets;

    internal LzDistanceDecoder(int recentCount, int cacheBuckets)
    {
        this.recentCount = recentCount;
        this.cacheBuckets = cacheBuckets;
        this.recentDistances = new int[recentCount];
        this.distanceCache = new int[cacheBuckets * 256];
    }

    /// <summary>
    /// Codes split as: 0 literal, 1 position minus value, 2 through 1+recentCount a recent slot
    /// plus a value, higher codes a table bucket. With recentCount 4, code 7 selects bucket 1,
    /// entries 256 to 511.
    /// </summary>
    internal int DecodeDistance(int position, byte code)
    {
        int distance;
        if (code == 0)
        {
            distance = StreamReadHelpers.Read7BitEncodedInt(this.input);
        }
        else if (code == 1)
        {
            distance = position - StreamReadHelpers.Read7BitEncodedInt(this.input);
        }
        else if (code - 2 < this.recentCount)
        {
            distance = this.recentDistances[code - 2] + StreamReadHelpers.Read7BitEncodedInt(this.input);
        }
        else
        {
            var bucket = code - (2 + this.recentCount);
            distance = this.distanceCache[bucket * 256 + StreamReadHelpers.ReadSingleByte(this.input)];
        }

        this.Remember(distance);
        return distance;
    }

    internal void SetInput(byte[] data)
    {
        this.recentIndex = 0;
        Array.Clear(this.recentDistances, 0, this.recentDistances.Length);
        Array.Clear(this.distanceCache, 0, this.distanceCache.Length);
        this.input = new MemoryStream(data, false);
    }

    private void Remember(int distance)
    {
        if (this.recentCount > 0)
        {
            this.recentDistances[this.recentIndex] = distance;
            this.recentIndex = (this.recentIndex + 1) % this.recentCount;
        }

        if (this.cacheBuckets > 0)
        {
            // The slot is the distance modulo the table size; with 2 buckets, distance 600 lands
            // in slot 88.
            this.distanceCache[distance % (this.cacheBuckets * 256)] = distance;
        }
    }
}
