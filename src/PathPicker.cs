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
      // A null title becomes "Select folder" rather than an empty caption.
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
    bool flag = false;

    // Version 6 and above get the Vista-style dialog driven by reflection into OpenFileDialog's
    // non-public members; older systems fall back to FolderBrowserDialog.
    if (Environment.OSVersion.Version.Major >= 6)
    {
      var r = new ReflectionInvoker("System.Windows.Forms");

      uint num = 0;
      Type typeIFileDialog = r.FindType("FileDialogNative.IFileDialog");
      object dialog = r.InvokeMethodByName(_instance, "CreateVistaDialog", new object[0]);
      r.InvokeMethodByName(_instance, "OnBeforeVistaDialog", new object[] { dialog });

      uint options = (uint)r.InvokeOnType(typeof(FileDialog), _instance, "GetOptions", new object[0]);
      // Adding FOS_PICKFOLDERS to the options the file dialog would normally use turns the file
      // picker into a folder picker while keeping its other settings.
      options |= (uint)r.GetStaticFieldValue("FOS", "FOS_PICKFOLDERS");
      r.InvokeOnType(typeIFileDialog, dialog, "SetOptions", new object[] { options });

      object filterManager = r.CreateInstance("FileDialog+VistaDialogEvents", new object[] { _instance });
      object[] adviceParameters = new object[] { filterManager, num };

      // Advise writes the cookie back into the array slot, so the value must be read from
      // adviceParameters after the call and not from num.
      r.InvokeOnType(typeIFileDialog, dialog, "Advise", adviceParameters);
      num = (uint)adviceParameters[1];
      try
      {
        int num3 = (int)r.InvokeOnType(typeIFileDialog, dialog, "Show", new object[] { hwndOwner });
        // Show returns an HRESULT; only zero counts as the user confirming a choice, so a cancel
        // or an error both yield false.
        flag = 0 == num3;
      }
      finally
      {
        // Unadvise runs in finally so the event sink is always detached with the same cookie, and
        // KeepAlive holds the sink until then.
        r.InvokeOnType(typeIFileDialog, dialog, "Unadvise", new object[] { num });
        GC.KeepAlive(filterManager);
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

      // The chosen folder is stored as FileName so both branches expose the result through the
      // same property.
      _instance.FileName = dlg.SelectedPath;
      flag = true;
    }

    return flag;
  }
}
