using System;
using System.Reflection;
using System.Threading;
using Xunit;

/// <summary>
/// One running launcher: a later start hands its arguments over and steps back, and saved arguments
/// are given once. A start's mutex belongs to its thread, so each start runs on a thread of its own.
/// The running copy's wake-up handler needs WPF (not under Mono), so the second start is made while
/// the slot is held under SingleInstance's mutex name, before any copy listens for the wake-up.
/// </summary>
public sealed class SingleInstanceTests
{
    public SingleInstanceTests()
    {
        TestEnvironment.Init();
    }

    [Fact]
    public void SecondStartHandsArgumentsToFirst_AndFreeSlotLetsOneStartThrough()
    {
        var name = (string)typeof(SingleInstance)
            .GetMethod("GetName", BindingFlags.NonPublic | BindingFlags.Static)
            .Invoke(null, new object[] { ConnectionType.Local, "mutex" });
        var release = new ManualResetEvent(false);
        var held = new ManualResetEvent(false);
        var first = new Thread(() =>
            {
                using (var mutex = new Mutex(false, name))
                {
                    mutex.WaitOne();
                    held.Set();
                    release.WaitOne();
                    mutex.ReleaseMutex();
                }
            });
        first.Start();
        held.WaitOne();

        Assert.False(RunStart());
        Assert.Equal(Environment.GetCommandLineArgs(), LaunchArguments.LoadArgs());

        release.Set();
        first.Join();
        Assert.True(RunStart());
    }

    [Fact]
    public void LoadArgs_GivesSavedArgumentsOnce()
    {
        LaunchArguments.argsCaptured = true;
        LaunchArguments.SaveArgs();

        Assert.Equal(Environment.GetCommandLineArgs(), LaunchArguments.LoadArgs());
        Assert.Empty(LaunchArguments.LoadArgs());
    }

    private static bool RunStart()
    {
        var result = false;
        var thread = new Thread(() => result = SingleInstance.Start());
        thread.Start();
        thread.Join();
        return result;
    }
}
