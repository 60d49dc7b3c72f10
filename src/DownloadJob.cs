/*
 * Tracks the observable state of one download: progress, byte counts, speed and a DownloadState
 * status. Each value sits in a private field, and subscribers are told about it only when a setter
 * receives a value that differs from the stored one. Handlers are attached through Add and Remove
 * methods that swap the whole delegate chain with a compare-and-swap loop, so handlers added from
 * two threads at once are not lost. The Status setter also reports active or inactive through
 * onActiveChanged. Cancel and Pause each throw unless their request flag was set first, and they
 * then change Status and notify.
 */
using System;
using System.Threading;
using App.Views;

public sealed class DownloadJob
{
    public readonly string filePath;

    public readonly string tempPath;

    public readonly Action<PackageRef> onFinished;

    /// <summary>
    /// Cancel invokes this with a PackageRef built from filePath and url and carrying
    /// ResultState.Cancelled.
    /// </summary>
    public readonly Action<PackageRef> onFailed;

    /// <summary>
    /// Receives false when Status becomes Paused and true when it becomes InProgress or Preparing;
    /// no other status calls it.
    /// </summary>
    public readonly Action<bool> onActiveChanged;

    public readonly string url;

    /// <summary>
    /// Written through SetCancelRequested; Cancel throws unless this flag is true.
    /// </summary>
    private bool cancelRequested;

    private byte progress;

    private long bytesDone;

    private long bytesTotal;

    /// <summary>
    /// Pause resets this to 0 through SetSpeed.
    /// </summary>
    private long speed;

    private DownloadState state;

    /// <summary>
    /// These chains are never changed in place; the Add and Remove methods publish a new combined
    /// or reduced delegate in their place.
    /// </summary>
    private Action<byte> onProgressChanged;

    private Action<long> onBytesDoneChanged;

    private Action<long> onBytesTotalChanged;

    private Action<long> onSpeedChanged;

    private Action<DownloadState> onStatusChanged;

    private ProductInstall host;

    private bool pauseRequested;

    private string title;

    /// <summary>
    /// onActiveChanged is assigned before Status is set. No change handlers can be attached yet,
    /// and Pending is none of the statuses that call onActiveChanged, so setting Pending here
    /// notifies no one.
    /// </summary>
    public DownloadJob(ProductInstall host,
                       string title,
                       string url,
                       string filePath,
                       string tempPath,
                       Action<PackageRef> onFinished,
                       Action<PackageRef> onFailed,
                       Action<bool> onActiveChanged)
    {
        this.SetHost(host);

        this.Title = title;
        this.url = url;
        this.filePath = filePath;
        this.tempPath = tempPath;
        this.onFinished = onFinished;
        this.onFailed = onFailed;
        this.onActiveChanged = onActiveChanged;

        this.Status = DownloadState.Pending;
    }

    /// <summary>
    /// Reads the current chain, builds a combined copy and publishes it only if no other thread
    /// replaced the chain in the meantime; otherwise it retries with the fresh chain. Combining
    /// with a null handler leaves the chain as it was.
    /// </summary>
    public void AddProgressHandler(Action<byte> handler)
    {
        Action<byte> oldHandlers;
        Action<byte> newHandlers;
        do
        {
            oldHandlers = this.onProgressChanged;
            newHandlers = (Action<byte>)Delegate.Combine(oldHandlers, handler);
        } while (Interlocked.CompareExchange(ref this.onProgressChanged, newHandlers, oldHandlers) != oldHandlers);
    }

    /// <summary>
    /// Uses the same retry loop. Delegate.Remove drops the last matching occurrence, returns the
    /// chain unchanged when the handler is absent and yields null once the last handler is removed.
    /// </summary>
    public void RemoveProgressHandler(Action<byte> handler)
    {
        Action<byte> oldHandlers;
        Action<byte> newHandlers;
        do
        {
            oldHandlers = this.onProgressChanged;
            newHandlers = (Action<byte>)Delegate.Remove(oldHandlers, handler);
        } while (Interlocked.CompareExchange(ref this.onProgressChanged, newHandlers, oldHandlers) != oldHandlers);
    }

    /// <summary>
    /// The add and remove pairs for bytes done, bytes total, speed and status below repeat the same
    /// compare-and-swap pattern, each on its own field.
    /// </summary>
    public void AddBytesDoneHandler(Action<long> handler)
    {
        Action<long> oldHandlers;
        Action<long> newHandlers;
        do
        {
            oldHandlers = this.onBytesDoneChanged;
            newHandlers = (Action<long>)Delegate.Combine(oldHandlers, handler);
        } while (Interlocked.CompareExchange(ref this.onBytesDoneChanged,
                                             newHandlers,
                                             oldHandlers)
                 != oldHandlers);
    }

    public void RemoveBytesDoneHandler(Action<long> handler)
    {
        Action<long> oldHandlers;
        Action<long> newHandlers;
        do
        {
            oldHandlers = this.onBytesDoneChanged;
            newHandlers = (Action<long>)Delegate.Remove(oldHandlers, handler);
        } while (Interlocked.CompareExchange(ref this.onBytesDoneChanged,
                                             newHandlers,
                                             oldHandlers)
                 != oldHandlers);
    }

    public void AddBytesTotalHandler(Action<long> handler)
    {
        Action<long> oldHandlers;
        Action<long> newHandlers;
        do
        {
            oldHandlers = this.onBytesTotalChanged;
            newHandlers = (Action<long>)Delegate.Combine(oldHandlers, handler);
        } while (Interlocked.CompareExchange(ref this.onBytesTotalChanged,
                                             newHandlers,
                                             oldHandlers)
                 != oldHandlers);
    }

    public void RemoveBytesTotalHandler(Action<long> handler)
    {
        Action<long> oldHandlers;
        Action<long> newHandlers;
        do
        {
            oldHandlers = this.onBytesTotalChanged;
            newHandlers = (Action<long>)Delegate.Remove(oldHandlers, handler);
        } while (Interlocked.CompareExchange(ref this.onBytesTotalChanged,
                                             newHandlers,
                                             oldHandlers)
                 != oldHandlers);
    }

    public void AddSpeedHandler(Action<long> handler)
    {
        Action<long> oldHandlers;
        Action<long> newHandlers;
        do
        {
            oldHandlers = this.onSpeedChanged;
            newHandlers = (Action<long>)Delegate.Combine(oldHandlers, handler);
        } while (Interlocked.CompareExchange(ref this.onSpeedChanged,
                                             newHandlers,
                                             oldHandlers)
                 != oldHandlers);
    }

    public void RemoveSpeedHandler(Action<long> handler)
    {
        Action<long> oldHandlers;
        Action<long> newHandlers;
        do
        {
            oldHandlers = this.onSpeedChanged;
            newHandlers = (Action<long>)Delegate.Remove(oldHandlers, handler);
        } while (Interlocked.CompareExchange(ref this.onSpeedChanged,
                                             newHandlers,
                                             oldHandlers)
                 != oldHandlers);
    }

    public void AddStatusHandler(Action<DownloadState> handler)
    {
        Action<DownloadState> oldHandlers;
        Action<DownloadState> newHandlers;
        do
        {
            oldHandlers = this.onStatusChanged;
            newHandlers = (Action<DownloadState>)Delegate.Combine(oldHandlers, handler);
        } while (Interlocked.CompareExchange(ref this.onStatusChanged, newHandlers, oldHandlers) != oldHandlers);
    }

    public void RemoveStatusHandler(Action<DownloadState> handler)
    {
        Action<DownloadState> oldHandlers;
        Action<DownloadState> newHandlers;
        do
        {
            oldHandlers = this.onStatusChanged;
            newHandlers = (Action<DownloadState>)Delegate.Remove(oldHandlers, handler);
        } while (Interlocked.CompareExchange(ref this.onStatusChanged, newHandlers, oldHandlers) != oldHandlers);
    }

    public ProductInstall GetHost()
    {
        return this.host;
    }

    public void SetHost(ProductInstall value)
    {
        this.host = value;
    }

    public bool IsCancelRequested()
    {
        return this.cancelRequested;
    }

    /// <summary>
    /// Setting the same value again does nothing. When the flag turns true while a pause is
    /// requested, the job is cancelled at once; otherwise only the flag changes. Turning the flag
    /// back to false never undoes a cancellation.
    /// </summary>
    public void SetCancelRequested(bool value)
    {
        if (this.cancelRequested == value)
        {
            return;
        }

        this.cancelRequested = value;
        if (this.cancelRequested)
        {
            // Example: after SetPauseRequested(true), calling SetCancelRequested(true) calls
            // Cancel, which sets Status to Cancelled and invokes onFailed. Without a pause
            // request, nothing happens here beyond storing the flag.
            if (this.IsPauseRequested())
            {
                this.Cancel();
            }
        }
    }

    public bool IsPauseRequested()
    {
        return this.pauseRequested;
    }

    /// <summary>
    /// Only stores the flag. It does not call Pause, and unlike SetCancelRequested it has no
    /// equality check.
    /// </summary>
    public void SetPauseRequested(bool value)
    {
        this.pauseRequested = value;
    }

    public byte Progress
    {
        get { return this.progress; }

        set
        {
            if (this.progress == value)
            {
                return;
            }

            this.progress = value;
            // The null-conditional invoke reads the field once, so a handler removed concurrently
            // cannot lead to a call on null.
            this.onProgressChanged?.Invoke(value);
        }
    }

    public long GetBytesDone()
    {
        return this.bytesDone;
    }

    /// <summary>
    /// Notifies the same way Progress does, only on a change: setting 500 twice raises
    /// onBytesDoneChanged once.
    /// </summary>
    public void SetBytesDone(long value)
    {
        if (value == this.bytesDone)
        {
            return;
        }

        this.bytesDone = value;
        this.onBytesDoneChanged?.Invoke(value);
    }

    public long GetBytesTotal()
    {
        return this.bytesTotal;
    }

    public void SetBytesTotal(long value)
    {
        if (value == this.bytesTotal)
        {
            return;
        }

        this.bytesTotal = value;
        this.onBytesTotalChanged?.Invoke(value);
    }

    public long GetSpeed()
    {
        return this.speed;
    }

    public void SetSpeed(long value)
    {
        if (value == this.speed)
        {
            return;
        }

        this.speed = value;
        this.onSpeedChanged?.Invoke(value);
    }

    public DownloadState Status
    {
        get { return this.state; }

        set
        {
            if (this.state == value)
            {
                return;
            }

            this.state = value;
            // Status handlers always run before onActiveChanged is called.
            this.onStatusChanged?.Invoke(this.state);

            var callback = this.onActiveChanged;
            if (callback != null)
            {
                // Example: InProgress to Paused calls callback(false), and Paused to Preparing
                // calls callback(true). A move to Cancelled or Pending calls nothing, so an active
                // job that is cancelled is not reported as inactive here.
                if (this.state == DownloadState.Paused)
                {
                    callback(false);
                }
                else if (this.state == DownloadState.InProgress
                         || this.state == DownloadState.Preparing)
                {
                    callback(true);
                }
            }
        }
    }

    public string Title
    {
        get { return this.title; }

        set { this.title = value; }
    }

    /// <summary>
    /// SetCancelRequested(true) must come first. Status then becomes Cancelled and the status
    /// handlers run, the job is logged using its ToString text, and only after that is onFailed
    /// invoked.
    /// </summary>
    public void Cancel()
    {
        if (!this.IsCancelRequested())
        {
            throw new Exception(ResourceStrings.Get(-2135208497));
        }

        Status = DownloadState.Cancelled;

        // AppServices.GetLogger is used without a null check, so a logger must already be set.
        AppServices.GetLogger().Log(ResourceStrings.Get(-2135208467) + this, LogLevel.Info);
        this.onFailed?.Invoke(new PackageRef(this.filePath, this.url, ResultState.Cancelled));
    }

    /// <summary>
    /// Throws unless pauseRequested is set. Status changes first, which reports inactive through
    /// onActiveChanged; then speed drops to 0, so speed handlers see the stop after the status
    /// change.
    /// </summary>
    public void Pause()
    {
        if (!this.IsPauseRequested())
        {
            throw new Exception(ResourceStrings.Get(-2135208563));
        }

        Status = DownloadState.Paused;
        this.SetSpeed(0);
        AppServices.GetLogger().Log(ResourceStrings.Get(-2135208532) + this, LogLevel.Info);
    }

    /// <summary>
    /// Fills a resource format string with Title, filePath and url in that order. Cancel and Pause
    /// use it for their log lines.
    /// </summary>
    public override string ToString()
    {
        return string.Format(ResourceStrings.Get(-2135208625), Title, this.filePath, this.url);
    }
}
