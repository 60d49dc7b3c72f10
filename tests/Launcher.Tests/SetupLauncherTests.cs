using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using Xunit;

/// <summary>
/// The launcher's own update: the downloaded build copies itself over the installed launcher and
/// starts it; the restarted launcher deletes the download and the folder it leaves empty.
/// </summary>
public sealed class SetupLauncherTests : IDisposable
{
    private readonly string dir = Path.Combine(TestEnvironment.Root, "setup-" + Guid.NewGuid().ToString("N"));

    public SetupLauncherTests()
    {
        TestEnvironment.Init();
        Directory.CreateDirectory(this.dir);
    }

    public void Dispose()
    {
        if (Directory.Exists(this.dir))
        {
            Directory.Delete(this.dir, true);
        }
    }

    /// <summary>
    /// The launcher's path comes from the entry assembly, which the test host lacks: the update runs
    /// in a domain that has executed a small build made here, which only writes down its arguments.
    /// </summary>
    [Fact]
    public void CopyAndLaunch_CopiesThisBuildOverTheLauncherAndStartsIt()
    {
        var build = this.MakeBuild();
        var target = Path.Combine(this.dir, "installed", "Launcher.exe");
        Directory.CreateDirectory(Path.GetDirectoryName(target));
        File.WriteAllText(target, "old build");
        var started = Path.Combine(this.dir, "started.txt");
        var domain = AppDomain.CreateDomain("update", null, AppDomain.CurrentDomain.SetupInformation);
        try
        {
            domain.ExecuteAssembly(build);
            File.Delete(started);
            domain.SetData("target", target);
            domain.DoCallBack(RunCopyAndLaunch);
        }
        finally
        {
            AppDomain.Unload(domain);
        }

        Assert.Equal(File.ReadAllBytes(build), File.ReadAllBytes(target));
        // The started build writes the file on its own; wait until it reads whole.
        Assert.True(TestWait.Until(
            () =>
            {
                try
                {
                    return File.ReadAllLines(started).Length == 2;
                }
                catch (IOException)
                {
                    return false;
                }
            },
            20000));
        Assert.Equal(new[] { ResourceStrings.Get(-2135213769), build }, File.ReadAllLines(started));
    }

    [Fact]
    public void DeleteFileAndReset_DeletesDownloadAndItsEmptyFolderOnly()
    {
        var alone = Path.Combine(this.dir, "alone", "LauncherUpdate.exe");
        var shared = Path.Combine(this.dir, "shared", "LauncherUpdate.exe");
        var other = Path.Combine(this.dir, "shared", "other.txt");
        Directory.CreateDirectory(Path.GetDirectoryName(alone));
        Directory.CreateDirectory(Path.GetDirectoryName(shared));
        File.WriteAllText(alone, "update");
        File.WriteAllText(shared, "update");
        File.WriteAllText(other, "keep");

        SetupLauncher.DeleteFileAndReset(alone);
        SetupLauncher.DeleteFileAndReset(shared);

        Assert.False(Directory.Exists(Path.GetDirectoryName(alone)));
        Assert.False(File.Exists(shared));
        Assert.True(File.Exists(other));
    }

    private static void RunCopyAndLaunch()
    {
        AppServices.SetLogger(new FileLogger("Logs", LogLevel.Debug));
        SetupLauncher.CopyAndLaunch((string)AppDomain.CurrentDomain.GetData("target"));
    }

    /// <summary>A program whose Main writes its arguments to started.txt in the test folder.</summary>
    private string MakeBuild()
    {
        var assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(
            new AssemblyName("UpdateBuild"), AssemblyBuilderAccess.Save, this.dir);
        var type = assembly.DefineDynamicModule("UpdateBuild", "UpdateBuild.exe").DefineType("Program");
        var main = type.DefineMethod("Main", MethodAttributes.Static | MethodAttributes.Public, null, new[] { typeof(string[]) });
        var il = main.GetILGenerator();
        il.Emit(OpCodes.Ldstr, Path.Combine(this.dir, "started.txt"));
        il.Emit(OpCodes.Ldarg_0);
        il.Emit(OpCodes.Call, typeof(File).GetMethod("WriteAllLines", new[] { typeof(string), typeof(string[]) }));
        il.Emit(OpCodes.Ret);
        type.CreateType();
        assembly.SetEntryPoint(main, PEFileKinds.ConsoleApplication);
        assembly.Save("UpdateBuild.exe");
        return Path.Combine(this.dir, "UpdateBuild.exe");
    }
}
