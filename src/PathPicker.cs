/*
 * Lets the user choose a folder and reports the choice through FileName. On Windows version 6 or
 * later it reaches non-public members of OpenFileDialog by reflection, adds the pick-folders
 * option to the native dialog and shows it. On older systems it falls back to FolderBrowserDialog.
 * Either way the chosen path ends up in the wrapped dialog's FileName.
 */
using System;
using System.Windows.Forms;

/// <summary>
/// Wraps up the non-public methods of the System.Windows.Forms.OpenFileDialog
/// class.
/// </summary>
public sealed class PathPicker
{
  private OpenFileDialog _instance;
  public PathPicker()
  {
    _instance = new OpenFileDialog();
    _instance.Filter = "any files (*.*)|*.*";
    _instance.AddExtension = false;
    // Not requiring an existing file lets a folder path be accepted as the result.
    _instance.CheckFileExists = false;
    _instance.DereferenceLinks = true;
    _instance.Multiselect = false;//true - allow multi select
  }

  public string FileName
  {
    get { return _instance.FileName; }
  }

  /// <summary>
  /// Gets the initial directory.
  /// </summary>
  public string GetInitialDirectory()
  {
    return _instance.InitialDirectory;
  }
  /// <summary>
  /// Sets the initial directory.
  /// </summary>
  public void SetInitialDirectory(string path)
  {
    // A null or empty path falls back to the process's current directory.
    _instance.InitialDirectory = string.IsNullOrEmpty(path) ? Environment.CurrentDirectory : path;
  }

  public string Title 
  {
    get
    {
      return _instance.Title;
    }
    set
    {
      _instance.Title = value == null ? "Select folder" : value;
    }
  }

  public bool ShowDialog()
  {
    return ShowDialog(IntPtr.Zero);
  }

  /// <summary>
  /// The main driver routine.
  /// </summary>
  public bool ShowDialog(IntPtr hwndOwner)
  {
    bool confirmed = false;

    if (Environment.OSVersion.Version.Major >= 6)
    {
      var reflection = new ReflectionInvoker("System.Windows.Forms");

      uint cookie = 0;
      Type typeIFileDialog = reflection.FindType("FileDialogNative.IFileDialog");
      object dialog = reflection.InvokeMethodByName(_instance, "CreateVistaDialog", new object[0]);
      reflection.InvokeMethodByName(_instance, "OnBeforeVistaDialog", new object[] { dialog });

      // The dialog's current options are kept and the pick-folders flag is OR-ed in, so the native
      // dialog returns folders instead of files.
      uint options = (uint)reflection.InvokeOnType(typeof(FileDialog), _instance, "GetOptions", new object[0]);
      options |= (uint)reflection.GetStaticFieldValue("FOS", "FOS_PICKFOLDERS");
      reflection.InvokeOnType(typeIFileDialog, dialog, "SetOptions", new object[] { options });

      object eventSink = reflection.CreateInstance("FileDialog+VistaDialogEvents", new object[] { _instance });
      object[] adviceParameters = new object[] { eventSink, cookie };

      // Advise writes the cookie back into the array slot, so the value must be read from
      // adviceParameters after the call and not from cookie.
      reflection.InvokeOnType(typeIFileDialog, dialog, "Advise", adviceParameters);
      cookie = (uint)adviceParameters[1];
      try
      {
        int hresult = (int)reflection.InvokeOnType(typeIFileDialog, dialog, "Show", new object[] { hwndOwner });
        // 0 is S_OK; any other HRESULT, such as from a cancelled dialog, leaves confirmed false.
        confirmed = 0 == hresult;
      }
      finally
      {
        // Unadvise runs in finally, so the sink is detached even when Show throws, and KeepAlive
        // keeps the sink reachable until then.
        reflection.InvokeOnType(typeIFileDialog, dialog, "Unadvise", new object[] { cookie });
        GC.KeepAlive(eventSink);
      }
    }
    else
    {
      var dlg = new FolderBrowserDialog();

      dlg.Description = Title;
      dlg.SelectedPath = GetInitialDirectory();
      dlg.ShowNewFolderButton = false;

      if (dlg.ShowDialog(new WindowHandleWrapper(hwndOwner)) != DialogResult.OK)
      {
        return false;
      }

      // Copying the path into the wrapped dialog lets FileName report it just as in the other
      // branch.
      _instance.FileName = dlg.SelectedPath;
      confirmed = true;
    }

    return confirmed;
  }
}
