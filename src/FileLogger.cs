/*
 * Writes timestamped lines to a log file inside a resolved directory, with a new file opened at
 * construction and named after the current time. Each entry is formatted, encoded and written
 * straight to the stream. If a write throws, the stream is closed, a fresh file is created and the
 * entry is tried once more. If creating the file fails, the error goes to the console and to the
 * error handlers, which are added and removed lock-free with compare-exchange loops. Dispose
 * writes a closing entry, then closes the stream.
 */
using System;
using System.IO;
using System.Threading;

internal sealed class FileLogger : LoggerBase
{
    private readonly string path;

    private bool disposed;

    /// <summary>
    /// True only while WriteEntry is recovering from a failed write, including the nested writes
    /// made during that recovery.
    /// </summary>
    private bool recreating;

    /// <summary>
    /// Replaced by each CreateFile call and set to null by Dispose.
    /// </summary>
    private FileStream fileStream;

    /// <summary>
    /// Invoked only when TryRecreateFileStream cannot open a new file.
    /// </summary>
    private EventHandler errorRaisedHandlers;

    public FileLogger(string path, LogLevel level = LogLevel.Info)
    {
        // This is a directory; CreateFile creates it if needed and places a generated file name
        // inside it.
        this.path = PathHelpers.ResolveRootedPath(path);
        this.level = level;
        // Needs the path resolved first, because CreateFile opens the file and writes the first
        // entry to it.
        this.CreateFile();
    }

    public void AddErrorRaised(EventHandler handler)
    {
        // Reads the current list, builds a combined delegate, and stores it only if the field
        // still holds what was read; otherwise it retries with the list another thread stored, so
        // no concurrent add is lost.
        EventHandler initialHandler = this.errorRaisedHandlers;
        while (true)
        {
            var comparand = initialHandler;
            var resultHandler = (EventHandler)Delegate.Combine(comparand, handler);
            initialHandler = Interlocked.CompareExchange(ref this.errorRaisedHandlers, resultHandler, comparand);
            if (initialHandler == comparand)
            {
                return;
            }
        }
    }

    public void RemoveErrorRaised(EventHandler handler)
    {
        // Same loop as AddErrorRaised; removing a handler that is not in the list leaves the list
        // unchanged.
        EventHandler initialHandler = this.errorRaisedHandlers;
        while (true)
        {
            var comparand = initialHandler;
            var resultHandler = (EventHandler)Delegate.Remove(comparand, handler);
            initialHandler = Interlocked.CompareExchange(ref this.errorRaisedHandlers, resultHandler, comparand);
            if (initialHandler == comparand)
            {
                return;
            }
        }
    }

    public override void Dispose()
    {
        if (this.disposed)
        {
            return;
        }

        this.disposed = true;
        // Written before the stream closes; a second Dispose call returns early and writes
        // nothing.
        this.WriteEntry("Logging disposed", null, LogLevel.Important);

        this.fileStream.Flush();
        this.fileStream.Close();
        this.fileStream = null;

        GC.SuppressFinalize(this);
    }

    protected override void WriteEntry(
        string message,
        DateTime? messageDateTime = null,
        LogLevel level = LogLevel.Info)
    {
        // Yields a line such as "[yyyy.MM.dd HH:mm:ss] [Important] Logging initialized" followed
        // by a newline.
        var date = (messageDateTime ?? DateTime.Now).ToString("yyyy.MM.dd HH:mm:ss");
        var messageWithDate = string.Format("[{0}] [{1}] {2}{3}",
                                            date,
                                            level,
                                            message,
                                            Environment.NewLine);
        var bytes = StringCodec.GetBytes(messageWithDate);
        try
        {
            this.fileStream.Write(bytes, 0, bytes.Length);
        }
        catch (Exception)
        {
            // A write that fails on the newly opened file too (a full disk, say) is dropped.
            if (this.recreating)
            {
                return;
            }

            // Set before recreating because CreateFile itself writes "Logging initialized"; if
            // that write fails, the nested call returns instead of starting another recreation.
            this.recreating = true;
            var retried = this.TryRecreateFileStream();
            if (retried)
            {
                // The retry runs with recreating set, so a second failure ends the recursion.
                this.WriteEntry(message, messageDateTime, level);
            }

            // Cleared so that a later failure can try recreating the file again.
            this.recreating = false;
        }
    }

    private string GetFileNameNew()
    {
        var date = DateTime.Now;
        // The name has one-second resolution, so a file created within the same second gets the
        // same name, and FileMode.Append adds to it.
        return @"Launcher-" + date.ToString("yyyy.MM.dd_HH-mm-ss") + @".log";
    }

    private void CreateFile()
    {
        if (!Directory.Exists(this.path))
        {
            Directory.CreateDirectory(this.path);
        }

        var fileName = Path.Combine(this.path, this.GetFileNameNew());
        // FileShare.ReadWrite lets other processes open the log while it is being written; the
        // 16-byte buffer keeps almost nothing waiting in the stream.
        this.fileStream = new FileStream(fileName,
                                         FileMode.Append,
                                         FileAccess.Write,
                                         FileShare.ReadWrite,
                                         bufferSize: 16,
                                         useAsync: false);
        this.WriteEntry("Logging initialized", null, LogLevel.Important);
    }

    private bool TryRecreateFileStream()
    {
        // try to close the file stream
        try
        {
            // Flush and Close errors are ignored because the old stream is being dropped whatever
            // happens.
            this.fileStream.Flush();
        }
        catch
        {
            // ignore
        }

        try
        {
            this.fileStream.Close();
        }
        catch
        {
            // ignore
        }

        try
        {
            this.CreateFile();
            return true;
        }
        catch (Exception ex)
        {
            Console.WriteLine("Logging error at {0}{1}{2}{3}",
                              DateTime.Now,
                              Environment.NewLine,
                              ex.Message,
                              ex.StackTrace);
            // The null-conditional call skips this when no handler is registered.
            this.errorRaisedHandlers?.Invoke(this, EventArgs.Empty);
            return false;
        }
    }
}
