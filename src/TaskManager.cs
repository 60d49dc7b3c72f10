using System;
using System.Linq;
using App.Views;

/// <summary>
/// Process-wide singleton, created eagerly when the type is first touched and reached through
/// GetInstance.
/// </summary>
public sealed class TaskManager : IDisposable
{
    private static readonly TaskManager instance = new TaskManager();

    private readonly DownloadQueue tasks = new DownloadQueue();

    private byte maxConcurrency = 4;

    public static TaskManager GetInstance()
    {
        return instance;
    }

    public DownloadQueue GetTasks()
    {
        return tasks;
    }

    public byte GetMaxConcurrency()
    {
        return maxConcurrency;
    }

    public void SetMaxConcurrency(byte value)
    {
        this.maxConcurrency = value;
    }

    /// <summary>
    /// Both the cache file path and the indexed cache path come from the same fileName. The job is
    /// queued before it is returned.
    /// </summary>
    public DownloadJob CreateTask(
        ProductInstall owner,
        string title,
        string url,
        string fileName,
        Action<byte> progressHandler,
        Action<PackageRef> onCompleted,
        Action<PackageRef> onFailed,
        Action<bool> onActiveChanged)
    {
        var cacheFilePath = PathHelpers.GetCacheFilePath(fileName);
        var tempPath = PathHelpers.GetDownloadTempPath(fileName);
        var job = new DownloadJob(owner, title, url, cacheFilePath, tempPath, onCompleted, onFailed, onActiveChanged);
        job.AddProgressHandler(progressHandler);
        tasks.Enqueue(job);
        return job;
    }

    /// <summary>
    /// Asks every queued job whose host matches owner by == to cancel. Jobs with other hosts are
    /// left untouched.
    /// </summary>
    public void CancelTasksOf(ProductInstall owner)
    {
        foreach (var task in tasks.GetJobs().Where(job => job.GetHost() == owner))
        {
            task.SetCancelRequested(true);
        }
    }

    public void Dispose()
    {
        this.tasks.Dispose();
    }

    /// <summary>
    /// Matching is ordinal and case-sensitive. Only Pending, Preparing and InProgress jobs count,
    /// so finished or failed jobs with the same url give false.
    /// </summary>
    public bool HasTaskForUrl(string url)
    {
        return tasks.GetJobs().Any(
            job => job.url.Equals(url, StringComparison.Ordinal)
                   && (job.Status == DownloadState.InProgress
                       || job.Status == DownloadState.Preparing
                       || job.Status == DownloadState.Pending));
    }

    public void ResumeTask(DownloadJob job)
    {
        this.tasks.ResumeJob(job);
    }
}
