using System;
using System.Windows.Forms;

/// <summary>
/// Lets a raw window handle own a Windows Forms dialog.
/// </summary>
public sealed class WindowHandleWrapper : IWin32Window
{
  private readonly IntPtr handle;

  public WindowHandleWrapper(IntPtr handle)
  {
    this.handle = handle;
  }

  public IntPtr Handle
  {
    get { return handle; }
  }
}
