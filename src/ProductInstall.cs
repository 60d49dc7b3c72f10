/*
 * Keeps the state of one installed product and its child entries. Most persisted state lives as
 * small hidden files in a hidden folder inside the install directory: the installed version, an
 * install marker, an experimental-preference flag and an icon. Every private path helper goes
 * through EnsureInstallDirectory, so reading a path can create that folder. Setters compare with
 * the current value and raise their change event only on a real change, and the Add/Remove pairs
 * change each subscriber list without locking by using compare-exchange. Child entries take their
 * experimental preference from their parent, and AcquireLock allows one labelled lock at a time,
 * which HasLockedChildren reports.
 */
using App.Views;
using BelnoFen.Launcher.Core.MasterServer.DTO;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

public partial class ProductInstall
{
    /// <summary>
    /// Set by Initialize and read through the virtual Title property, which subclasses may
    /// override.
    /// </summary>
    protected string title;

    /// <summary>
    /// Change it only through SetCurrentDownload so that CurrentDownloadChanged subscribers are
    /// told.
    /// </summary>
    private DownloadJob currentDownload;

    /// <summary>
    /// Non-null while a lock taken by AcquireLock is held. ReleaseLock, which is handed to the
    /// DisposableAction, sets it back to null.
    /// </summary>
    private DisposableAction activeLock;

    private bool hidden;

    /// <summary>
    /// Byte range 0 to 255. It is reset to 0 whenever Status changes to a new value.
    /// </summary>
    private byte progress;

    private InstallState status;

    /// <summary>
    /// Null means no experimental version is known, and GetTargetVersion then falls back to the
    /// stable one.
    /// </summary>
    private ReleaseVersion? versionLatestExperimental;

    /// <summary>
    /// Null means no stable version is known. If the experimental version is also null,
    /// GetTargetVersion yields null.
    /// </summary>
    private ReleaseVersion? versionLatestStable;

    /// <summary>
    /// Each delegate field below holds the invocation list for one notification. It is changed only
    /// by its Add/Remove pair, and raisers copy it into a local before the null check so that a
    /// concurrent removal can't null it between the check and the call.
    /// </summary>
    private EventHandler eventCurrentDownloadChanged;

    private EventHandler eventChildrenChanged;

    /// <summary>
    /// Takes no sender or arguments, and RaiseIconChanged invokes it on the UI thread.
    /// </summary>
    private Action eventIconChanged;

    private EventHandler eventHiddenChanged;

    private EventHandler eventRefreshed;

    private EventHandler eventModListRequested;

    /// <summary>
    /// Passes the new progress value to subscribers instead of a sender.
    /// </summary>
    private Action<byte> eventProgressChanged;

    private EventHandler eventStatusChanged;

    private EventHandler eventInstalledVersionChanged;

    private EventHandler eventLatestExperimentalChanged;

    private EventHandler eventLatestStableChanged;

    private string description;

    private string editionTitle;

    private string installRoot;

    private string iconUrl;

    private int revision;

    private ItemDTO itemInfo;

    private Process process;

    /// <summary>
    /// The value GetInstallName returns, so it determines the install directory, the game directory
    /// and the hidden install folder.
    /// </summary>
    private string installTag;

    /// <summary>
    /// Guards the check-and-set of activeLock so that two concurrent AcquireLock calls cannot both
    /// succeed.
    /// </summary>
    private readonly object lockObject = new object();

    /// <summary>
    /// Children are unique under their equality, and UpdateChildren keeps this set in step with a
    /// list it is given.
    /// </summary>
    private readonly HashSet<ProductInstall> children = new HashSet<ProductInstall>();

    public void AddCurrentDownloadChanged(EventHandler value)
    {
        // Reads the current list and builds a combined delegate (Combine with a null list returns
        // value itself). It stores the result only if the field still holds what was read. If
        // another thread changed the field in between, CompareExchange returns the newer list and
        // the loop retries with it.
        EventHandler eventHandler = this.eventCurrentDownloadChanged;
        EventHandler comparand;
        do
        {
            comparand = eventHandler;
            EventHandler combined = (EventHandler)Delegate.Combine(comparand, value);
            eventHandler = Interlocked.CompareExchange(ref this.eventCurrentDownloadChanged, combined, comparand);
        }
        while ((object)eventHandler != comparand);
    }

    public void RemoveCurrentDownloadChanged(EventHandler value)
    {
        // Uses the same retry loop as the Add method. Removing the only subscriber leaves the
        // field null. Removing a handler that isn't subscribed leaves the list unchanged, so the
        // exchange succeeds on the first pass.
        EventHandler eventHandler = this.eventCurrentDownloadChanged;
        EventHandler comparand;
        do
        {
            comparand = eventHandler;
            EventHandler remaining = (EventHandler)Delegate.Remove(comparand, value);
            eventHandler = Interlocked.CompareExchange(ref this.eventCurrentDownloadChanged, remaining, comparand);
        }
        while ((object)eventHandler != comparand);
    }

    public void AddChildrenChanged(EventHandler value)
    {
        // Same compare-exchange retry as AddCurrentDownloadChanged, for the ChildrenChanged list.
        EventHandler eventHandler = this.eventChildrenChanged;
        EventHandler comparand;
        do
        {
            comparand = eventHandler;
            EventHandler combined = (EventHandler)Delegate.Combine(comparand, value);
            eventHandler = Interlocked.CompareExchange(ref this.eventChildrenChanged, combined, comparand);
        }
        while ((object)eventHandler != comparand);
    }

    public void RemoveChildrenChanged(EventHandler value)
    {
        // Same compare-exchange retry as RemoveCurrentDownloadChanged, for the ChildrenChanged
        // list.
        EventHandler eventHandler = this.eventChildrenChanged;
        EventHandler comparand;
        do
        {
            comparand = eventHandler;
            EventHandler remaining = (EventHandler)Delegate.Remove(comparand, value);
            eventHandler = Interlocked.CompareExchange(ref this.eventChildrenChanged, remaining, comparand);
        }
        while ((object)eventHandler != comparand);
    }

    public void AddIconChanged(Action value)
    {
        // Same retry pattern, on the Action-typed IconChanged list.
        Action action = this.eventIconChanged;
        Action comparand;
        do
        {
            comparand = action;
            Action combined = (Action)Delegate.Combine(comparand, value);
            action = Interlocked.CompareExchange(ref this.eventIconChanged, combined, comparand);
        }
        while ((object)action != comparand);
    }

    public void RemoveIconChanged(Action value)
    {
        // Same retry pattern as the other Remove methods, for IconChanged.
        Action action = this.eventIconChanged;
        Action comparand;
        do
        {
            comparand = action;
            Action remaining = (Action)Delegate.Remove(comparand, value);
            action = Interlocked.CompareExchange(ref this.eventIconChanged, remaining, comparand);
        }
        while ((object)action != comparand);
    }

    public void AddHiddenChanged(EventHandler value)
    {
        // Same compare-exchange retry, for HiddenChanged.
        EventHandler eventHandler = this.eventHiddenChanged;
        EventHandler comparand;
        do
        {
            comparand = eventHandler;
            EventHandler combined = (EventHandler)Delegate.Combine(comparand, value);
            eventHandler = Interlocked.CompareExchange(ref this.eventHiddenChanged, combined, comparand);
        }
        while ((object)eventHandler != comparand);
    }

    public void RemoveHiddenChanged(EventHandler value)
    {
        // Same compare-exchange retry, for HiddenChanged removal.
        EventHandler eventHandler = this.eventHiddenChanged;
        EventHandler comparand;
        do
        {
            comparand = eventHandler;
            EventHandler remaining = (EventHandler)Delegate.Remove(comparand, value);
            eventHandler = Interlocked.CompareExchange(ref this.eventHiddenChanged, remaining, comparand);
        }
        while ((object)eventHandler != comparand);
    }

    public void AddRefreshed(EventHandler value)
    {
        // Same compare-exchange retry, for Refreshed, which SetPrefersExperimental raises on this
        // install and its children.
        EventHandler eventHandler = this.eventRefreshed;
        EventHandler comparand;
        do
        {
            comparand = eventHandler;
            EventHandler combined = (EventHandler)Delegate.Combine(comparand, value);
            eventHandler = Interlocked.CompareExchange(ref this.eventRefreshed, combined, comparand);
        }
        while ((object)eventHandler != comparand);
    }

    public void RemoveRefreshed(EventHandler value)
    {
        // Same compare-exchange retry, for Refreshed removal.
        EventHandler eventHandler = this.eventRefreshed;
        EventHandler comparand;
        do
        {
            comparand = eventHandler;
            EventHandler remaining = (EventHandler)Delegate.Remove(comparand, value);
            eventHandler = Interlocked.CompareExchange(ref this.eventRefreshed, remaining, comparand);
        }
        while ((object)eventHandler != comparand);
    }

    public void AddModListRequested(EventHandler value)
    {
        // Same compare-exchange retry, for ModListRequested, which only RaiseModListRequested
        // raises.
        EventHandler eventHandler = this.eventModListRequested;
        EventHandler comparand;
        do
        {
            comparand = eventHandler;
            EventHandler combined = (EventHandler)Delegate.Combine(comparand, value);
            eventHandler = Interlocked.CompareExchange(ref this.eventModListRequested, combined, comparand);
        }
        while ((object)eventHandler != comparand);
    }

    public void RemoveModListRequested(EventHandler value)
    {
        // Same compare-exchange retry, for ModListRequested removal.
        EventHandler eventHandler = this.eventModListRequested;
        EventHandler comparand;
        do
        {
            comparand = eventHandler;
            EventHandler remaining = (EventHandler)Delegate.Remove(comparand, value);
            eventHandler = Interlocked.CompareExchange(ref this.eventModListRequested, remaining, comparand);
        }
        while ((object)eventHandler != comparand);
    }

    public void AddProgressChanged(Action<byte> value)
    {
        // Same compare-exchange retry, for the byte-valued ProgressChanged list.
        Action<byte> action = this.eventProgressChanged;
        Action<byte> comparand;
        do
        {
            comparand = action;
            Action<byte> combined = (Action<byte>)Delegate.Combine(comparand, value);
            action = Interlocked.CompareExchange(ref this.eventProgressChanged, combined, comparand);
        }
        while ((object)action != comparand);
    }

    public void RemoveProgressChanged(Action<byte> value)
    {
        // Same compare-exchange retry, for ProgressChanged removal.
        Action<byte> action = this.eventProgressChanged;
        Action<byte> comparand;
        do
        {
            comparand = action;
            Action<byte> remaining = (Action<byte>)Delegate.Remove(comparand, value);
            action = Interlocked.CompareExchange(ref this.eventProgressChanged, remaining, comparand);
        }
        while ((object)action != comparand);
    }

    public void AddStatusChanged(EventHandler value)
    {
        // Same compare-exchange retry, for StatusChanged.
        EventHandler eventHandler = this.eventStatusChanged;
        EventHandler comparand;
        do
        {
            comparand = eventHandler;
            EventHandler combined = (EventHandler)Delegate.Combine(comparand, value);
            eventHandler = Interlocked.CompareExchange(ref this.eventStatusChanged, combined, comparand);
        }
        while ((object)eventHandler != comparand);
    }

    public void RemoveStatusChanged(EventHandler value)
    {
        // Same compare-exchange retry, for StatusChanged removal.
        EventHandler eventHandler = this.eventStatusChanged;
        EventHandler comparand;
        do
        {
            comparand = eventHandler;
            EventHandler remaining = (EventHandler)Delegate.Remove(comparand, value);
            eventHandler = Interlocked.CompareExchange(ref this.eventStatusChanged, remaining, comparand);
        }
        while ((object)eventHandler != comparand);
    }

    public void AddInstalledVersionChanged(EventHandler value)
    {
        // Same compare-exchange retry, for InstalledVersionChanged.
        EventHandler eventHandler = this.eventInstalledVersionChanged;
        EventHandler comparand;
        do
        {
            comparand = eventHandler;
            EventHandler combined = (EventHandler)Delegate.Combine(comparand, value);
            eventHandler = Interlocked.CompareExchange(ref this.eventInstalledVersionChanged, combined, comparand);
        }
        while ((object)eventHandler != comparand);
    }

    public void RemoveInstalledVersionChanged(EventHandler value)
    {
        // Same compare-exchange retry, for InstalledVersionChanged removal.
        EventHandler eventHandler = this.eventInstalledVersionChanged;
        EventHandler comparand;
        do
        {
            comparand = eventHandler;
            EventHandler remaining = (EventHandler)Delegate.Remove(comparand, value);
            eventHandler = Interlocked.CompareExchange(ref this.eventInstalledVersionChanged, remaining, comparand);
        }
        while ((object)eventHandler != comparand);
    }

    public void AddLatestExperimentalChanged(EventHandler value)
    {
        // Same compare-exchange retry, for LatestExperimentalChanged.
        EventHandler eventHandler = this.eventLatestExperimentalChanged;
        EventHandler comparand;
        do
        {
            comparand = eventHandler;
            EventHandler combined = (EventHandler)Delegate.Combine(comparand, value);
            eventHandler = Interlocked.CompareExchange(ref this.eventLatestExperimentalChanged, combined, comparand);
        }
        while ((object)eventHandler != comparand);
    }

    public void RemoveLatestExperimentalChanged(EventHandler value)
    {
        // Same compare-exchange retry, for LatestExperimentalChanged removal.
        EventHandler eventHandler = this.eventLatestExperimentalChanged;
        EventHandler comparand;
        do
        {
            comparand = eventHandler;
            EventHandler remaining = (EventHandler)Delegate.Remove(comparand, value);
            eventHandler = Interlocked.CompareExchange(ref this.eventLatestExperimentalChanged, remaining, comparand);
        }
        while ((object)eventHandler != comparand);
    }

    public void AddLatestStableChanged(EventHandler value)
    {
        // Same compare-exchange retry, for LatestStableChanged.
        EventHandler eventHandler = this.eventLatestStableChanged;
        EventHandler comparand;
        do
        {
            comparand = eventHandler;
            EventHandler combined = (EventHandler)Delegate.Combine(comparand, value);
            eventHandler = Interlocked.CompareExchange(ref this.eventLatestStableChanged, combined, comparand);
        }
        while ((object)eventHandler != comparand);
    }

    public void RemoveLatestStableChanged(EventHandler value)
    {
        // Same compare-exchange retry, for LatestStableChanged removal.
        EventHandler eventHandler = this.eventLatestStableChanged;
        EventHandler comparand;
        do
        {
            comparand = eventHandler;
            EventHandler remaining = (EventHandler)Delegate.Remove(comparand, value);
            eventHandler = Interlocked.CompareExchange(ref this.eventLatestStableChanged, remaining, comparand);
        }
        while ((object)eventHandler != comparand);
    }

    public DownloadJob GetCurrentDownload()
    {
        return currentDownload;
    }

    /// <summary>
    /// Reference comparison, so assigning the current job again raises no CurrentDownloadChanged.
    /// </summary>
    public void SetCurrentDownload(DownloadJob value)
    {
        if (value == currentDownload)
        {
            return;
        }
        currentDownload = value;
        EventHandler eventHandler = this.eventCurrentDownloadChanged;
        if (eventHandler != null)
        {
            eventHandler(this, EventArgs.Empty);
        }
    }

    public string Description
    {
        get
        {
            return description;
        }
        set
        {
            description = value;
        }
    }

    public IReadOnlyList<ProductInstall> GetChildren()
    {
        // Returns a copy, so callers can keep iterating while UpdateChildren changes the set. The
        // order is whatever the HashSet enumerates.
        return children.ToList();
    }

    public string GetInstallDirectory()
    {
        // The personal-path location named by the install tag. The hidden install folder from
        // GetInstallFolder sits beneath it.
        return PathHelpers.GetPersonalPath(GetInstallName());
    }

    public string EditionTitle
    {
        get
        {
            return editionTitle;
        }
        private set
        {
            editionTitle = value;
        }
    }

    public string GetInstallName()
    {
        // The install name is simply the install tag.
        return GetInstallTag();
    }

    public string GetInstallRoot()
    {
        return installRoot;
    }

    public void SetInstallRoot(string value)
    {
        installRoot = value;
    }

    /// <summary>
    /// Null means no icon file is present. Building the path also creates the install folder.
    /// </summary>
    public string FindIcon()
    {
        string text = GetIconPath();
        if (!File.Exists(text))
        {
            return null;
        }
        return text;
    }

    public string GetIconUrl()
    {
        return iconUrl;
    }

    public void SetIconUrl(string value)
    {
        iconUrl = value;
    }

    public int GetRevision()
    {
        return revision;
    }

    public void SetRevision(int value)
    {
        revision = value;
    }

    public virtual string GetGameDirectory()
    {
        // Virtual. The base version returns the install-name directory with a trailing separator.
        return PathHelpers.GetDirectoryPathWithSeparator(GetInstallName());
    }

    public virtual bool HasLockedChildren()
    {
        // True if this install holds a lock, or if any direct child does. Grandchildren are not
        // checked.
        if (activeLock == null)
        {
            return children.Any(child => child.activeLock != null);
        }
        return true;
    }

    public bool HasInstallMarker()
    {
        // Only the file's presence counts, since it is written empty. Building the path also
        // creates the install folder.
        return File.Exists(GetInstallMarkerPath());
    }

    public void SetInstallMarker(bool value)
    {
        // Returns early when the marker already matches, so repeated calls do no file work. No
        // event is raised either way.
        if (HasInstallMarker() == value)
        {
            return;
        }
        string path = GetInstallMarkerPath();
        if (value)
        {
            // To set the marker, the parent directory is created, an empty file is written and
            // then hidden. To clear it, the file is deleted.
            FileSystemHelper.EnsureDirectory(Path.GetDirectoryName(path));
            FileSystemHelper.WriteAllTextSafe(path, string.Empty);
            File.SetAttributes(path, FileAttributes.Hidden);
        }
        else
        {
            FileSystemHelper.DeleteFileSafe(path);
        }
    }

    public bool IsUpToDate()
    {
        // Uses lifted nullable operators, so == is true when both sides are null and > is false
        // when either side is null. For example, installed 1.3 against target 1.2 gives true, both
        // unknown gives true, and installed null against target 1.0 gives false.
        ReleaseVersion? targetVersion = GetTargetVersion();
        if (VersionInstalled == targetVersion)
        {
            return true;
        }
        return VersionInstalled > targetVersion;
    }

    public bool IsExecutablePresent()
    {
        // Reports whether the file that ExecutableLocator names under the install directory exists
        // on disk.
        string path = ExecutableLocator.FindExecutable(GetInstallDirectory());
        return File.Exists(path);
    }

    public bool IsHidden()
    {
        return hidden;
    }

    public void SetHidden(bool value)
    {
        if (value != hidden)
        {
            hidden = value;
            // The local copy keeps the null check and the call on the same list.
            EventHandler eventHandler = this.eventHiddenChanged;
            if (eventHandler != null)
            {
                eventHandler(this, EventArgs.Empty);
            }
        }
    }

    public bool PrefersExperimental()
    {
        // A ChildEntry defers to its parent, so the chain climbs until a non-child install answers
        // from its own flag file.
        if (!(this is ChildEntry childEntry))
        {
            return File.Exists(GetFlagFilePath());
        }
        return childEntry.GetParent().PrefersExperimental();
    }

    public void SetPrefersExperimental(bool value)
    {
        if (PrefersExperimental() == value)
        {
            return;
        }
        // On a ChildEntry no flag file is written, because the flag is read only on the root
        // install.
        if (!(this is ChildEntry))
        {
            string path = GetFlagFilePath();
            if (value)
            {
                FileSystemHelper.EnsureDirectory(Path.GetDirectoryName(path));
                FileSystemHelper.WriteAllTextSafe(path, string.Empty);
                File.SetAttributes(path, FileAttributes.Hidden);
            }
            else
            {
                FileSystemHelper.DeleteFileSafe(path);
            }
        }
        // Refreshed is raised on this install and on every child, because a child's preference, and
        // so its GetTargetVersion, follows the parent's flag file.
        EventHandler eventHandler = this.eventRefreshed;
        if (eventHandler != null)
        {
            eventHandler(this, EventArgs.Empty);
        }
        foreach (ProductInstall child in children)
        {
            EventHandler comparand = child.eventRefreshed;
            if (comparand != null)
            {
                comparand(child, EventArgs.Empty);
            }
        }
    }

    public bool IsRunning()
    {
        // Checked only while a version file exists, then asks whether any process holds the
        // executable file.
        return VersionInstalled.HasValue && FileSystemHelper.HasProcessesLocking(GetExecutablePath());
    }

    public ItemDTO GetItemInfo()
    {
        return itemInfo;
    }

    public void SetItemInfo(ItemDTO value)
    {
        itemInfo = value;
    }

    public string EnsureInstallDirectory()
    {
        // Creates the folder and marks it hidden only when it doesn't exist yet, so an existing
        // folder keeps its attributes. The returned path ends in a separator, so callers append
        // file names by concatenation.
        string text = GetInstallFolder();
        if (!Directory.Exists(text))
        {
            FileSystemHelper.EnsureDirectory(text);
            DirectoryInfo directoryInfo = new DirectoryInfo(text);
            directoryInfo.Attributes |= FileAttributes.Hidden;
        }
        return text;
    }

    public byte Progress
    {
        get
        {
            return progress;
        }
        set
        {
            // Raises ProgressChanged only on a real change, passing the new value.
            if (progress == value)
            {
                return;
            }
            progress = value;
            Action<byte> action = this.eventProgressChanged;
            if (action != null)
            {
                action(progress);
            }
        }
    }

    public Process GetProcess()
    {
        return process;
    }

    public void SetProcess(Process value)
    {
        process = value;
    }

    public InstallState Status
    {
        get
        {
            return status;
        }
        set
        {
            // On a change, StatusChanged fires first while the old progress still stands. Progress
            // is then reset to 0, which raises ProgressChanged only if progress was non-zero.
            if (value != status)
            {
                status = value;
                EventHandler eventHandler = this.eventStatusChanged;
                if (eventHandler != null)
                {
                    eventHandler(this, EventArgs.Empty);
                }
                Progress = 0;
            }
        }
    }

    public string GetInstallTag()
    {
        return installTag;
    }

    public void SetInstallTag(string value)
    {
        installTag = value;
    }

    public virtual string Title
    {
        get
        {
            return title;
        }
    }

    public ReleaseVersion? VersionInstalled
    {
        get
        {
            // Reads the disk on every access, with no caching. A missing file means not installed.
            string text = GetVersionFilePath();
            if (File.Exists(text))
            {
                string content = FileSystemHelper.ReadAllTextUtf8(text);
                try
                {
                    return ReleaseVersion.Parse(content);
                }
                catch (Exception exception)
                {
                    AppServices.GetLogger().LogException(exception, ResourceStrings.Get(-2135205767) + content);
                    return null;
                }
            }
            return null;
        }
        set
        {
            // This comparison reads the version file again. Assigning the value already on disk
            // writes nothing and raises no event.
            if (value == VersionInstalled)
            {
                return;
            }
            string text = GetVersionFilePath();
            // The old file is deleted before writing because it is hidden, as in SaveIcon.
            // Assigning null just leaves it deleted.
            FileSystemHelper.DeleteFileSafe(text);
            if (value.HasValue)
            {
                FileSystemHelper.EnsureDirectory(Path.GetDirectoryName(text));
                File.WriteAllText(text, value.ToString(), Encoding.UTF8);
                File.SetAttributes(text, FileAttributes.Hidden);
            }
            EventHandler eventHandler = this.eventInstalledVersionChanged;
            if (eventHandler != null)
            {
                eventHandler(this, EventArgs.Empty);
            }
        }
    }

    public ReleaseVersion? VersionLatestExperimental
    {
        get
        {
            return versionLatestExperimental;
        }
        set
        {
            // The event fires only when the cached value really changes, including a change to or
            // from null.
            if (versionLatestExperimental != value)
            {
                versionLatestExperimental = value;
                EventHandler eventHandler = this.eventLatestExperimentalChanged;
                if (eventHandler != null)
                {
                    eventHandler(this, EventArgs.Empty);
                }
            }
        }
    }

    public ReleaseVersion? GetTargetVersion()
    {
        // Without the preference the result is always the stable version. With it, an unknown
        // experimental version falls back to stable: experimental null and stable 2.0 gives 2.0.
        if (!PrefersExperimental())
        {
            return versionLatestStable;
        }
        return VersionLatestExperimental ?? versionLatestStable;
    }

    public ReleaseVersion? VersionLatestStable
    {
        get
        {
            return versionLatestStable;
        }
        set
        {
            // The event fires only when the cached value changes, and GetTargetVersion reads this
            // field directly.
            if (versionLatestStable != value)
            {
                versionLatestStable = value;
                EventHandler eventHandler = this.eventLatestStableChanged;
                if (eventHandler != null)
                {
                    eventHandler(this, EventArgs.Empty);
                }
            }
        }
    }

    public string GetStateFilePath()
    {
        // Another file inside the hidden install folder, and reaching it creates that folder.
        return EnsureInstallDirectory() + ResourceStrings.Get(-2135205863);
    }

    public void RaiseModListRequested()
    {
        // Lets other code ask subscribers for the mod list. No state changes here.
        EventHandler eventHandler = this.eventModListRequested;
        if (eventHandler != null)
        {
            eventHandler(this, EventArgs.Empty);
        }
    }

    public void UpdateChildren(List<ChildEntry> entries)
    {
        bool changed = false;
        // First pass: drops children missing from entries. It iterates a copy because removing
        // from a HashSet while enumerating it throws.
        foreach (ProductInstall child in children.ToList())
        {
            if (entries.Contains<ProductInstall>(child))
            {
                continue;
            }
            children.Remove(child);
            changed = true;
        }
        // Second pass: adds new entries and calls SetParent only for those, since Add returns
        // false for entries already present or repeated in the list.
        foreach (ChildEntry entry in entries)
        {
            if (children.Add(entry))
            {
                entry.SetParent(this);
                changed = true;
            }
        }
        // At most one ChildrenChanged event per call, and none if the set ended unchanged.
        if (changed)
        {
            EventHandler eventHandler = this.eventChildrenChanged;
            eventHandler?.Invoke(this, EventArgs.Empty);
        }
    }

    public IDisposable AcquireLock(string label)
    {
        // Not re-entrant: a second call while the lock is held throws PackageException with this
        // install and the holder's label, even from the same caller. Disposing the returned object
        // releases the lock.
        lock (lockObject)
        {
            if (activeLock != null)
            {
                throw new PackageException(this, activeLock.GetLabel());
            }
            activeLock = new DisposableAction(label, ReleaseLock);
            return activeLock;
        }
    }

    /// <summary>
    /// Replaces any previous icon. The old file is deleted first because the icon is stored
    /// hidden, and writing over a hidden file fails. IconChanged is raised on the UI thread only
    /// after the file is written and hidden.
    /// </summary>
    public void SaveIcon(byte[] contentBytes)
    {
        string text = GetIconPath();
        FileSystemHelper.DeleteFileSafe(text);
        FileSystemHelper.WriteAllBytesSafe(text, contentBytes);
        File.SetAttributes(text, FileAttributes.Hidden);
        AppServices.GetDispatcher().InvokeOnUiThread(RaiseIconChanged);
    }

    public void Initialize(string gameTitle, string gameEditionTitle)
    {
        // Sets the values that Title and EditionTitle report. EditionTitle's setter is private, so
        // this is its only writer here.
        title = gameTitle;
        EditionTitle = gameEditionTitle;
    }

    public override string ToString()
    {
        // Reads the version file, so each call touches the disk and may create the install folder.
        return string.Format(ResourceStrings.Get(-2135205868), Title, VersionInstalled);
    }

    protected virtual string GetInstallFolder()
    {
        // Virtual. The base version places a fixed subfolder under the install directory and
        // appends a separator so that file names can be concatenated.
        string text = Path.Combine(PathHelpers.GetPersonalPath(GetInstallName()), ResourceStrings.Get(-2135205829));
        return text + Path.DirectorySeparatorChar;
    }

    /// <summary>
    /// Each private path helper below first makes sure the install folder exists, then appends its
    /// own file name.
    /// </summary>
    private string GetInstallMarkerPath()
    {
        return EnsureInstallDirectory() + ResourceStrings.Get(-2135205429);
    }

    private string GetIconPath()
    {
        return EnsureInstallDirectory() + ResourceStrings.Get(-2135205436);
    }

    private string GetFlagFilePath()
    {
        return EnsureInstallDirectory() + ResourceStrings.Get(-2135205424);
    }

    private string GetVersionFilePath()
    {
        return EnsureInstallDirectory() + ResourceStrings.Get(-2135205404);
    }

    private void ReleaseLock()
    {
        // Clears activeLock under the same lock as AcquireLock, so a release can't interleave with
        // the check-and-set there.
        lock (lockObject)
        {
            activeLock = null;
        }
    }

    /// <summary>
    /// Called through the dispatcher from SaveIcon, so subscribers run on the UI thread.
    /// </summary>
    private void RaiseIconChanged()
    {
        Action action = this.eventIconChanged;
        action?.Invoke();
    }
}
