/*
 * Exposes a read-only window of a fixed number of bytes, starting at a given offset in another
 * stream. Each Read moves the base stream to the window start plus the bytes already read, reads,
 * then puts the base position back. This lets the base stream be shared with code that tracks its
 * own position between calls. The window can only be advanced by reading; seeking, setting the
 * position, resizing and writing all throw.
 */
using System;
using System.IO;

public sealed class SegmentStream : Stream
{
    private readonly uint length;

    private readonly long start;

    private Stream fileStream;

    /// <summary>
    /// Bytes read from the window so far, from 0 up to the window length.
    /// </summary>
    private long streamPosition;

    public SegmentStream(
        Stream stream,
        long start,
        uint length)
    {
        this.length = length;
        this.SetBaseStream(stream);
        this.start = start;
    }

    public override bool CanRead => this.GetBaseStream().CanRead;

    public override bool CanSeek => false;

    public override bool CanWrite => false;

    public override long Length => this.length;

    public override long Position
    {
        get => this.streamPosition;
        // Throws, so the window position can only move forward through Read.
        set => throw new Exception("Seeking is not supported by this stream");
    }

    public Stream GetBaseStream()
    {
        return this.fileStream;
    }

    public void SetBaseStream(Stream stream)
    {
        this.fileStream = stream;
    }

    public override void Flush()
    {
        // we don't support writing so nothing to flush
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
        var initialPosition = this.GetBaseStream().Position;

        // With a length of 100, a position of 90 and a count of 64, this gives 10, so at most 10
        // bytes are read. At the end of the window it is 0, and Read returns 0.
        var streamLeft = this.length - this.streamPosition;
        if (streamLeft < 0)
        {
            // no bytes to read
            return 0;
        }

        count = (int)Math.Min(count, streamLeft);

        // Requires a seekable base stream, because its Position is set directly.
        this.GetBaseStream().Position = this.start + this.streamPosition;
        var result = this.GetBaseStream().Read(buffer, offset, count);
        this.streamPosition += result;

        // Restored even when fewer bytes than requested were read.
        this.GetBaseStream().Position = initialPosition;
        return result;
    }

    public override long Seek(long offset, SeekOrigin origin)
    {
        throw new Exception("Seeking is not supported by this stream");
    }

    public override void SetLength(long value)
    {
        throw new Exception("Changing the length is not supported by this stream");
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
        throw new NotSupportedException();
    }
}
