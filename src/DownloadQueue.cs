/*
 * Runs downloads one at a time on a background thread that the constructor starts. Enqueue puts a
 * job on the queue, adds it once to the list shown to callers and releases the semaphore, so the
 * Run loop wakes once per enqueued item and passes it to Download. Download streams the response
 * into the job's temporary file, resuming near the end of an existing partial file, and reports
 * bytes, percent and speed on the job. It then moves the finished file to the job's final path.
 * Completion, cancel, pause and failure callbacks run on the UI thread through the dispatcher, as
 * do queue change notifications.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using App.Views;

public sealed class DownloadQueue : IDisposable
{
    /// <summary>
    /// Holds each job ever enqueued, in first-add order; a resumed job is not added twice. No code
    /// in this class removes entries, so finished jobs stay listed.
    /// </summary>
    private readonly List<DownloadJob> downloadsList = new List<DownloadJob>();

    /// <summary>
    /// Jobs the worker is handling now; added and removed under locker around each Download call.
    /// </summary>
    private readonly List<DownloadJob> downloadsListProcessing = new List<DownloadJob>();

    /// <summary>
    /// Guards the queue and the processing list between Enqueue callers and the worker thread.
    /// </summary>
    private readonly object locker = new object();

    /// <summary>
    ///     Downloads queue
    /// </summary>
    private readonly Queue<DownloadJob> queue = new Queue<DownloadJob>();

    /// <summary>
    /// Counts queued items: Enqueue releases once per item and the worker waits once before each
    /// dequeue, so the count matches the queue length.
    /// </summary>
    private readonly Semaphore semaphore = new Semaphore(0, Int32.MaxValue);

    private readonly Thread thread;

    private EventHandler queueChanged;

    public DownloadQueue()
    {
        // The worker starts as soon as the queue is built and blocks on the semaphore until the
        // first Enqueue.
        this.thread = new Thread(this.Run);
        this.thread.Start();
    }

    public void AddChangedHandler(EventHandler eventHandler)
    {
        this.queueChanged += eventHandler;
    }

    public void RemoveChangedHandler(EventHandler eventHandler)
    {
        this.queueChanged -= eventHandler;
    }

    public ReadOnlyCollection<DownloadJob> GetJobs()
    {
        return this.downloadsList.AsReadOnly();
    }

    /// <summary>
    /// Counts jobs in the four states still tied to the queue: pending, preparing, in progress or
    /// paused.
    /// </summary>
    public int CountActiveJobs()
    {
        return this.downloadsList.Count(d => d.Status == DownloadState.InProgress
                                             || d.Status == DownloadState.Paused
                                             || d.Status == DownloadState.Pending
                                             || d.Status == DownloadState.Preparing);
    }

    /// <summary>
    /// The queue, the list and the semaphore release change together under the lock, so the worker
    /// cannot wake for an item not yet in the queue. Listeners are notified after the lock is
    /// released.
    /// </summary>
    public void Enqueue(DownloadJob item)
    {
        lock (this.locker)
        {
            this.queue.Enqueue(item);
            CollectionExtensions.AddIfMissing(this.downloadsList, item);
            this.semaphore.Release();
        }

        AppServices.GetLogger().Log("Added to downloads list: " + item, LogLevel.Info);
        this.OnQueueChanged();
    }

    public void Dispose()
    {
        this.thread.Abort();
    }

    /// <summary>
    /// Only a paused job can be resumed; any other status throws. The pause flag is cleared before
    /// re-enqueueing, so the worker does not stop the job again after its first chunk, and Download
    /// continues from the partial temp file.
    /// </summary>
    public void ResumeJob(DownloadJob item)
    {
        if (item.Status != DownloadState.Paused)
        {
            throw new Exception(
                "Download is not paused. Current status: "
                + item.Status);
        }

        item.SetPauseRequested(false);

        this.Enqueue(item);
    }

    /// <summary>
    /// Raises the changed event on the UI thread, so handlers may change UI-bound collections.
    /// </summary>
    protected void OnQueueChanged()
    {
        AppServices.GetDispatcher().InvokeOnUiThread(this.NotifyQueueChanged);
    }

    private void NotifyQueueChanged()
    {
        var handler = this.queueChanged;
        if (handler == null)
        {
            return;
        }

        handler(this, EventArgs.Empty);
    }

    /// <summary>
    /// Runs a job callback on the UI thread and logs any exception it throws, so the exception does
    /// not escape the dispatched action.
    /// </summary>
    private void RunOnDispatcher(Action action)
    {
        AppServices.GetDispatcher().InvokeOnUiThread(
            () =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    AppServices.GetLogger().LogException(ex, "Error when executing download callback");
                }
            });
    }

    /// <summary>
    /// Runs on the worker thread; any exception here, from the network or the file system, is
    /// caught by Run, which marks the job Failed. On cancel or pause it returns early and leaves
    /// the temp file in place, so only a fully read stream moves the file.
    /// </summary>
    private void Download(DownloadJob item)
    {
        var file = item.tempPath;
        item.Status = DownloadState.Preparing;
        item.Progress = 0;
        
        AppServices.GetLogger().Log("Downloading: " + item, LogLevel.Info);

        var game = item.GetHost();
        game?.SetCurrentDownload(item);

        var dirTemp = Path.GetDirectoryName(file);
        FileSystemHelper.EnsureDirectory(dirTemp);

        var existed = File.Exists(file);

        var request = HttpRequestFactory.CreateRequest(item.url);

        long offset;
        if (existed)
        {
            offset = FileSystemHelper.GetFileSize(file);
            // Resuming starts 64 KiB before the end of the existing file, so the last part is
            // fetched again and overwritten. For example, a 1,000,000-byte partial file gives an
            // offset of 934,464 (1,000,000 - 65,536); a file of 65,536 bytes or less gives offset
            // 0 and no Range header.
            offset -= 1024 * 64;
            if (offset > 0)
            {
                request.AddRange(offset);
            }
            else
            {
                offset = 0;
            }
        }
        else
        {
            offset = 0;
        }

        request.Timeout = 200000;
        var response = request.GetResponse();
        var stream = response.GetResponseStream();

        try
        {
            if (stream == null)
            {
                throw new Exception("Response stream is null");
            }

            // ContentLength covers only the bytes sent after the offset, so the total is the
            // offset plus that length.
            var size = offset + response.ContentLength;
            item.SetBytesTotal(size);

            item.Status = DownloadState.InProgress;
            // Free space is checked only for the bytes still to come, not for the whole file.
            FileSystemHelper.EnsureFreeSpace(file, response.ContentLength);

            using (var fileStream = FileSystemHelper.OpenFileSafe(file,
                existed ? FileMode.Open : FileMode.Create))
            {
                if (existed)
                {
                    // Writing starts at the offset, overwriting the re-fetched tail of the old
                    // file.
                    fileStream.Seek(offset, SeekOrigin.Begin);
                }

                var buffer = new byte[4096 * 4];

                var totalBytesReceivedCount = offset;
                item.SetBytesDone(totalBytesReceivedCount);

                // this is the approximate size of 1%
                var tasksize1Perc = Math.Max(1, (int)(size / 100));

                byte percPrevious = 0;

                // A resumed job starts from its existing share: 934,464 of 5,000,000 bytes gives
                // 934,464 / 50,000 = 18 percent.
                var percNow = (byte)(totalBytesReceivedCount / tasksize1Perc);
                if (percNow > percPrevious)
                {
                    percPrevious = percNow;
                    item.Progress = percPrevious;
                }

                // Bytes and start time of the current speed window, which is reset about once a
                // second.
                var intervalBytesCount = 0;
                var intervalStart = DateTime.Now;

                while (true)
                {
                    var bytesReadCount = stream.Read(buffer, 0, buffer.Length);
                    if (bytesReadCount == 0)
                    {
                        // A zero-byte read ends the stream, so progress is forced to 100 even if
                        // integer rounding left it lower.
                        item.Progress = 100;

                        // bytes count read; quit
                        break;
                    }

                    intervalBytesCount += bytesReadCount;

                    fileStream.Write(buffer, 0, bytesReadCount);

                    totalBytesReceivedCount += bytesReadCount;
                    item.SetBytesDone(totalBytesReceivedCount);

                    percNow = (byte)(totalBytesReceivedCount / tasksize1Perc);

                    if (percNow > percPrevious)
                    {
                        percPrevious = percNow;
                        item.Progress = percPrevious;
                    }

                    var intervalSeconds = (DateTime.Now - intervalStart).TotalSeconds;
                    if (intervalSeconds >= 1)
                    {
                        // Speed is in KiB per second over the last window; for example, 2,097,152
                        // bytes in 1.0 s gives 2048.
                        item.SetSpeed((long)(intervalBytesCount / 1024.0 / intervalSeconds));
                        intervalStart = DateTime.Now;
                        intervalBytesCount = 0;
                    }

                    // Cancel is checked before pause, so a job with both flags set is cancelled.
                    // Both flags are checked only after a chunk is written, so a read that blocks
                    // also delays them.
                    if (item.IsCancelRequested())
                    {
                        this.RunOnDispatcher(item.Cancel);
                        return;
                    }

                    if (item.IsPauseRequested())
                    {
                        this.RunOnDispatcher(item.Pause);
                        return;
                    }
                }
            }
        }
        finally
        {
            // The response stream is disposed on every exit: completion, cancel, pause or
            // exception.
            if (stream != null)
            {
                stream.Dispose();
            }
        }

        // recover original initial file name
        var newFile = item.filePath;

        var newFileDir = Path.GetDirectoryName(newFile);
        if (!Directory.Exists(newFileDir))
        {
            Directory.CreateDirectory(newFileDir);
        }

        // The file moves only after the whole stream was read; the temp directory is then removed
        // if it is left empty.
        FileSystemHelper.MoveFileSafe(file, newFile, true);

        AppServices.GetLogger().Log("Download complete: " + item, LogLevel.Important);

        FileSystemHelper.DeleteEmptyDirectory(dirTemp);

        // Complete status and onFinished are set on the UI thread only after the file is at its
        // final path.
        this.RunOnDispatcher(
            () =>
            {
                item.Status = DownloadState.Complete;
                item.onFinished(new PackageRef(newFile, item.url, ResultState.Success));
            });
    }

    /// <summary>
    ///     Loop for the processing thread
    /// </summary>
    private void Run()
    {
        // The loop has no normal exit; Dispose aborts the thread, and the resulting
        // ThreadAbortException is caught below.
        try
        {
            while (true)
            {
                DownloadJob item;
                // Blocks until Enqueue has released once for a queued item.
                this.semaphore.WaitOne();
                lock (this.locker)
                {
                    item = this.queue.Dequeue();
                    if (item == null)
                    {
                        continue;
                    }

                    this.downloadsListProcessing.Add(item);
                }

                try
                {
                    // Jobs run strictly one after another; a failing job is reported and the loop
                    // moves on to the next.
                    this.Download(item);
                }
                catch (Exception ex)
                {
                    // Status and onFailed are handled on the UI thread; onFailed receives the
                    // final file path although data was written to the temp path.
                    this.RunOnDispatcher(
                        () =>
                        {
                            AppServices.GetLogger().LogException(
                                ex,
                                "Error when processing download item: "
                                + item);

                            item.Status = DownloadState.Failed;
                            item.onFailed?.Invoke(new PackageRef(
                                                         item.filePath,
                                                         item.url,
                                                         ResultState.Failed));
                        });
                }
                finally
                {
                    lock (this.locker)
                    {
                        // Removed in finally so the processing list is cleared after success,
                        // cancel, pause or failure.
                        this.downloadsListProcessing.Remove(item);
                    }
                }
            }
        }
        catch (ThreadAbortException)
        {
        }
    }
}
