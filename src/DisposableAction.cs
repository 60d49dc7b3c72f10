using System;

/// <summary>
/// Wraps an action to run at most once when disposed, for use with using blocks. The label is
/// informational only.
/// </summary>
public sealed class DisposableAction : IDisposable
{
    private Action dispose;

    private string name;

    public DisposableAction(string name, Action dispose)
    {
        this.SetLabel(name);

        this.dispose = dispose;
    }

    public string GetLabel()
    {
        return this.name;
    }

    public void SetLabel(string value)
    {
        this.name = value;
    }

    public void Dispose()
    {
        // A null action, given at construction or left after a first Dispose, makes this a no-op.
        var disp = this.dispose;

        if (disp != null)
        {
            disp();

            // IMPORTANT: set dispose action to null or
            // multiple calls to Dispose will call the
            // dispose action multiple times.
            this.dispose = null;
        }
    }
}
