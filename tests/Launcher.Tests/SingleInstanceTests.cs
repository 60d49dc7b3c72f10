using System;
using System.Reflection;
using System.Threading;
using Xunit;

/// <summary>
/// One running launcher: a later start hands its arguments over (given once) and steps back.
/// A start's mutex belongs to its thread, so each start runs on a thread of its own.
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
            }) { IsBackground = true };
        var captured = LaunchArguments.argsCaptured;
        LaunchArguments.argsCaptured = true;
        first.Start();
        try
        {
            Assert.True(held.WaitOne(5000));

            Assert.False(RunStart());
            Assert.Equal(Environment.GetCommandLineArgs(), LaunchArguments.LoadArgs());
            Assert.Empty(LaunchArguments.LoadArgs());
        }
        finally
        {
            release.Set();
            first.Join(5000);
            LaunchArguments.argsCaptured = captured;
        }

        Assert.True(RunStart());
    }

    private static bool RunStart()
    {
        var result = false;
        var thread = new Thread(() => result = SingleInstance.Start());
        thread.Start();
        Assert.True(thread.Join(5000));
        return result;
    }
}
