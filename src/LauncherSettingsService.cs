using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Runtime.Serialization;
using System.Threading;
using BelnoFen.Launcher.Core.DAL;

/// <summary>
/// Holds the launcher's settings, saved under ResourceKeys.DataFolder whenever one changes, the
/// list of known games and the sign-in record. The settings are read when the type is first used,
/// which also sets the data folder of StringSettings. The sign-in record lives for this session
/// only: its protected store is not available.
/// </summary>
public sealed class LauncherSettingsService : IOptionalHolder
{
    private static readonly object settingsLock = new object();

    public static readonly LauncherSettingsService Instance = new LauncherSettingsService();

    private readonly ObservableCollection<ProductInstall> games = new ObservableCollection<ProductInstall>();

    private readonly LauncherSettings settings;

    private FileRecord? masterToken;

    private EventHandler eventSignInChanged;

    private LauncherSettingsService()
    {
        settings = LoadSettings();
        StringSettings.SetCurrentValue(settings.DataFolderPath);
    }

    public static bool IsAutoCloseWhenGameLaunch
    {
        get
        {
            return Instance.settings.IsAutoCloseWhenGameLaunch;
        }
        set
        {
            lock (settingsLock)
            {
                Instance.settings.IsAutoCloseWhenGameLaunch = value;
                Instance.SaveSettings();
            }
        }
    }

    /// <summary>
    /// The login name of the signed-in user; empty when nobody is signed in.
    /// </summary>
    public string UserLogin
    {
        get
        {
            return masterToken.HasValue ? masterToken.Value.Name ?? string.Empty : string.Empty;
        }
    }

    public static bool GetRecheckingRequired()
    {
        return Instance.settings.IsRecheckingRequired;
    }

    public static void SetRecheckingRequired(bool value)
    {
        lock (settingsLock)
        {
            Instance.settings.IsRecheckingRequired = value;
            Instance.SaveSettings();
        }
    }

    /// <summary>
    /// Saves the new data folder and makes it the current one for StringSettings.
    /// </summary>
    public static void SetDataFolderPath(string path)
    {
        lock (settingsLock)
        {
            Instance.settings.DataFolderPath = path;
            Instance.SaveSettings();
        }

        StringSettings.SetCurrentValue(path);
    }

    public ObservableCollection<ProductInstall> GetGames()
    {
        return games;
    }

    public FileRecord? GetValue()
    {
        return masterToken;
    }

    /// <summary>
    /// SignInChanged is raised only when the record actually changes.
    /// </summary>
    public void SetValue(FileRecord? value)
    {
        if (masterToken.Equals(value))
        {
            return;
        }

        masterToken = value;
        EventHandler eventHandler = this.eventSignInChanged;
        if (eventHandler != null)
        {
            eventHandler(this, EventArgs.Empty);
        }
    }

    public void AddSignInChanged(EventHandler value)
    {
        EventHandler eventHandler = this.eventSignInChanged;
        EventHandler previous;
        do
        {
            previous = eventHandler;
            EventHandler changed = (EventHandler)Delegate.Combine(previous, value);
            eventHandler = Interlocked.CompareExchange(ref this.eventSignInChanged, changed, previous);
        }
        while ((object)eventHandler != previous);
    }

    public void RemoveSignInChanged(EventHandler value)
    {
        EventHandler eventHandler = this.eventSignInChanged;
        EventHandler previous;
        do
        {
            previous = eventHandler;
            EventHandler changed = (EventHandler)Delegate.Remove(previous, value);
            eventHandler = Interlocked.CompareExchange(ref this.eventSignInChanged, changed, previous);
        }
        while ((object)eventHandler != previous);
    }

    private static string GetSettingsFilePath()
    {
        return Path.Combine(ResourceKeys.DataFolder, "LauncherSettings.xml");
    }

    /// <summary>
    /// A missing or unreadable file gives the defaults, as does a file without a data folder.
    /// </summary>
    private static LauncherSettings LoadSettings()
    {
        string path = GetSettingsFilePath();
        LauncherSettings loaded = null;
        if (File.Exists(path))
        {
            try
            {
                using (FileStream stream = File.OpenRead(path))
                {
                    loaded = (LauncherSettings)new DataContractSerializer(typeof(LauncherSettings)).ReadObject(stream);
                }
            }
            catch (Exception ex)
            {
                AppServices.GetLogger()?.LogException(ex, "Could not read the launcher settings: " + path);
            }
        }

        if (loaded == null)
        {
            return LauncherSettings.Default;
        }

        if (string.IsNullOrEmpty(loaded.DataFolderPath))
        {
            loaded.DataFolderPath = StringSettings.DefaultValue;
        }

        return loaded;
    }

    /// <summary>
    /// A failed write is logged; the changed value still holds for this session.
    /// </summary>
    private void SaveSettings()
    {
        string path = GetSettingsFilePath();
        try
        {
            FileSystemHelper.EnsureDirectory(ResourceKeys.DataFolder);
            using (FileStream stream = FileSystemHelper.CreateFileSafe(path))
            {
                new DataContractSerializer(typeof(LauncherSettings)).WriteObject(stream, settings);
            }
        }
        catch (Exception ex)
        {
            AppServices.GetLogger()?.LogException(ex, "Could not save the launcher settings: " + path);
        }
    }
}
