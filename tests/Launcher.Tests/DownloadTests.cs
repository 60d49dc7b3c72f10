/*
 * Runs downloads against a LocalFileServer whose chunk delay keeps a 2 MiB random file in flight,
 * and drives pause, resume and cancel through DownloadJob flags and TaskManager.ResumeTask. Two
 * tests start through GameInstallManager.UpdateGame and follow the game's InstallState; two create
 * a bare task and watch its completion or failure callback. Status changes happen on other
 * threads, so each check polls with TestWait.Until. Dispose cancels any job still running, waits
 * until it leaves the running states, then removes its files, stops the server and clears the
 * game's folders.
 */
using System;
using System.IO;
using System.Linq;
using App.Views;
using BelnoFen.Launcher.Win.Properties;
using Xunit;

/// <summary>
/// Downloads from a slow server on 127.0.0.1: pause, resume and cancel through the calls that
/// DownloadItem's commands make, with the game's status following the job.
/// </summary>
public sealed class DownloadTests : IDisposable
{
    /// <summary>
    /// 15 ms for each 16 KiB chunk makes 2 MiB (128 chunks) take about 2 seconds, long enough to
    /// act on mid-download.
    /// </summary>
    private readonly LocalFileServer server = new LocalFileServer { ChunkDelayMs = 15 };

    private readonly byte[] content = new byte[2 * 1024 * 1024];

    private readonly ProductInstall game = new ProductInstall();

    private DownloadJob job;

    public DownloadTests()
    {
        TestEnvironment.Init();
        // The fixed seed gives the same content on every run.
        new Random(7).NextBytes(this.content);
        this.game.SetInstallTag("dl-" + Guid.NewGuid().ToString("N"));
        // Revision 7 matches the package id that the first test serves.
        this.game.SetRevision(7);
        this.game.SetHidden(true);
        this.game.VersionLatestStable = ReleaseVersion.Parse("1.0.0");
    }

    public void Dispose()
    {
        if (this.job != null)
        {
            // A job still running is cancelled, so the shared download thread is free again.
            this.job.SetCancelRequested(true);
            TestWait.Until(() => this.job.Status != DownloadState.InProgress && this.job.Status != DownloadState.Preparing);
            File.Delete(this.job.tempPath);
            File.Delete(this.job.filePath);
        }

        this.server.Dispose();
        GameFolders.Remove(this.game);
    }

    [Fact]
    public void RunningGameDownload_PausesResumesAndCancels_WithGameStatusFollowing()
    {
        TestGames.ServePackage(this.server, 7, "1.0.0", this.content);
        GameInstallManager.UpdateGame(this.game, false, true);
        // The job is found by its host, and the last match is the one this update created.
        this.job = TaskManager.GetInstance().GetTasks().GetJobs().Last(j => j.GetHost() == this.game);
        // More than 160 KiB done, that is more than ten chunks, before the pause.
        Assert.True(TestWait.Until(() => this.job.GetBytesDone() > 160 * 1024));
        Assert.Equal(InstallState.Downloading, this.game.Status);

        this.job.SetPauseRequested(true); // DownloadItem's pause
        // The job's status is stored before its callbacks set the game's: wait for both.
        Assert.True(TestWait.Until(() => this.job.Status == DownloadState.Paused && this.game.Status == InstallState.DownloadingPaused));
        Assert.Equal(InstallState.DownloadingPaused, this.game.Status);

        TaskManager.GetInstance().ResumeTask(this.job); // DownloadItem's resume
        Assert.True(TestWait.Until(() => this.job.Status == DownloadState.InProgress && this.game.Status == InstallState.Downloading));
        Assert.Equal(InstallState.Downloading, this.game.Status);

        this.job.SetCancelRequested(true); // DownloadItem's cancel
        // Cancel both resets the game and deletes the file, so the wait covers both before the
        // asserts.
        Assert.True(TestWait.Until(() => this.game.Status == InstallState.NotInstalled && !File.Exists(this.job.filePath)));
        Assert.Equal(DownloadState.Cancelled, this.job.Status);
        Assert.Equal(InstallState.NotInstalled, this.game.Status);
        Assert.False(File.Exists(this.job.filePath));
    }

    [Fact]
    public void ResumedDownload_AsksForTheRestFrom64KbBeforeThePartialEnd_AndCompletesWhole()
    {
        PackageRef? finished = null;
        this.job = this.CreateTask(this.server.Add("whole.bin", this.content), p => finished = p, null);
        Assert.True(TestWait.Until(() => this.job.GetBytesDone() > 300 * 1024));
        this.job.SetPauseRequested(true);
        Assert.True(TestWait.Until(() => this.job.Status == DownloadState.Paused));
        // The byte count is read after the pause has settled, so it is the size the resume works
        // from.
        var partial = this.job.GetBytesDone();

        // With no delay, the rest of the file arrives quickly.
        this.server.ChunkDelayMs = 0;
        TaskManager.GetInstance().ResumeTask(this.job);

        Assert.True(TestWait.Until(() => finished.HasValue));
        Assert.Equal(DownloadState.Complete, this.job.Status);
        Assert.Equal(ResultState.Success, finished.Value.Result);
        // The resume asks from 64 KiB before the partial end. For example, 327680 bytes done gives
        // bytes=262144-.
        Assert.Equal("whole.bin bytes=" + (partial - 64 * 1024) + "-", this.server.Requests.Last());
        Assert.Equal(this.content, File.ReadAllBytes(this.job.filePath));
        // The temporary file is gone once the whole file is in place.
        Assert.False(File.Exists(this.job.tempPath));
    }

    [Fact]
    public void PausedDownload_CancelsAtOnce_AndOnlyAPausedOneCanResume()
    {
        PackageRef? cancelled = null;
        this.job = this.CreateTask(this.server.Add("paused.bin", this.content), null, p => cancelled = p);
        Assert.True(TestWait.Until(() => this.job.Status == DownloadState.InProgress));
        // ResumeTask throws for a job that is not paused.
        Assert.Throws<Exception>(() => TaskManager.GetInstance().ResumeTask(this.job));

        this.job.SetPauseRequested(true);
        Assert.True(TestWait.Until(() => this.job.Status == DownloadState.Paused));
        // On a paused job, cancel takes effect within this call, so the status and callback are
        // checked without waiting.
        this.job.SetCancelRequested(true);

        Assert.Equal(DownloadState.Cancelled, this.job.Status);
        Assert.Equal(ResultState.Cancelled, cancelled.Value.Result);
    }

    [Fact]
    public void MissingPackage_FailsTheDownload_GameReturnsToNotInstalledWithAMessage()
    {
        // Nothing has been added to the server, so the package request gets a 404.
        Settings.GetInstance()["DownloadServerUrl"] = this.server.BaseUrl;
        GameInstallManager.UpdateGame(this.game, false, true);
        this.job = TaskManager.GetInstance().GetTasks().GetJobs().Last(j => j.GetHost() == this.game);

        // The one message is the sign that the failure has been reported.
        Assert.True(TestWait.Until(() => TestEnvironment.Dialogs.Messages.Count == 1));
        Assert.Equal(DownloadState.Failed, this.job.Status);
        Assert.Equal(InstallState.NotInstalled, this.game.Status);
        Assert.Single(TestEnvironment.Dialogs.Messages);
    }

    private DownloadJob CreateTask(string url, Action<PackageRef> onCompleted, Action<PackageRef> onFailed)
    {
        // The callbacks under test go in the sixth and seventh places; the other delegates do
        // nothing.
        return TaskManager.GetInstance().CreateTask(
            null,
            "test download",
            url,
            "dl-" + Guid.NewGuid().ToString("N") + ".bin",
            _ => { },
            onCompleted,
            onFailed,
            _ => { });
    }
}
