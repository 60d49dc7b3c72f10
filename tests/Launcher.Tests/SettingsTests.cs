using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using BelnoFen.Launcher.Core.DAL;
using Xunit;

/// <summary>
/// The launcher's settings are saved when one changes and read back by the service's own loader
/// (what a new start of the launcher does).
/// </summary>
public sealed class SettingsTests : IDisposable
{
    private readonly string dataFolder;

    private readonly bool recheck;

    /// <summary>Set after TestEnvironment.Init, which moves the data folders under its Root.</summary>
    public SettingsTests()
    {
        TestEnvironment.Init();
        this.dataFolder = StringSettings.GetCurrentValue();
        this.recheck = LauncherSettingsService.GetRecheckingRequired();
    }

    public void Dispose()
    {
        LauncherSettingsService.IsAutoCloseWhenGameLaunch = false;
        LauncherSettingsService.SetRecheckingRequired(this.recheck);
        LauncherSettingsService.SetDataFolderPath(this.dataFolder);
    }

    [Fact]
    public void AutoCloseRecheckAndDataFolder_SurviveAReload()
    {
        var folder = Path.Combine(TestEnvironment.Root, "moved-data");

        LauncherSettingsService.IsAutoCloseWhenGameLaunch = true;
        LauncherSettingsService.SetRecheckingRequired(!this.recheck);
        LauncherSettingsService.SetDataFolderPath(folder);

        var reloaded = Reload();
        Assert.True(reloaded.IsAutoCloseWhenGameLaunch);
        Assert.Equal(!this.recheck, reloaded.IsRecheckingRequired);
        Assert.Equal(folder, reloaded.DataFolderPath);
        Assert.Equal(folder, StringSettings.GetCurrentValue());
    }

    [Fact]
    public void UnreadableFileGivesDefaults_AndAFileWithoutDataFolderGetsTheDefaultFolder()
    {
        var settingsFile = Path.Combine(ResourceKeys.DataFolder, "LauncherSettings.xml");
        File.WriteAllText(settingsFile, "not settings");
        var defaults = Reload();
        Assert.False(defaults.IsAutoCloseWhenGameLaunch);
        Assert.Equal(StringSettings.DefaultValue, defaults.DataFolderPath);

        using (var stream = File.Create(settingsFile))
        {
            new DataContractSerializer(typeof(LauncherSettings)).WriteObject(
                stream,
                new LauncherSettings { IsAutoCloseWhenGameLaunch = true });
        }

        var folderless = Reload();
        Assert.True(folderless.IsAutoCloseWhenGameLaunch);
        Assert.Equal(StringSettings.DefaultValue, folderless.DataFolderPath);
    }

    /// <summary>Reads the settings file again the way the service does when it is first used.</summary>
    private static LauncherSettings Reload()
    {
        return (LauncherSettings)typeof(LauncherSettingsService)
            .GetMethod("LoadSettings", BindingFlags.NonPublic | BindingFlags.Static)
            .Invoke(null, null);
    }
}
