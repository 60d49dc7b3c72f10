/*
 * Asks the Windows Restart Manager which processes hold a file open and returns them as Process
 * objects. A session is started under a fresh GUID key and the file is registered as its only
 * resource. RmGetList is then called twice: first without a buffer to learn the count, then with
 * an array of that size. Once the session has started it is always ended in the finally block. Any
 * exception, including a missing rstrtmgr.dll, returns the list gathered so far.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;

/// <summary>
/// Finds the processes holding a file open through the Windows Restart Manager.
/// </summary>
public static class FileLockScanner
{
    /// <summary>
    /// These are the Restart Manager name limits; the struct buffers add one character for the
    /// terminating null.
    /// </summary>
    private const int CchRmMaxAppName = 255;

    private const int CchRmMaxSvcName = 63;

    /// <summary>
    /// ERROR_MORE_DATA is what the first RmGetList call returns when processes exist but the empty
    /// buffer cannot hold them.
    /// </summary>
    private const int ErrorMoreData = 234;

    /// <summary>
    /// The processes that hold path open; an empty list when there are none or the lookup fails
    /// (also where the Restart Manager is not available).
    /// </summary>
    public static List<Process> GetLockingProcesses(string path)
    {
        var processes = new List<Process>();
        try
        {
            uint handle;
            // A new key for each call keeps concurrent lookups from sharing a session.
            var key = Guid.NewGuid().ToString();
            if (RmStartSession(out handle, 0, key) != 0)
            {
                return processes;
            }

            try
            {
                string[] resources = { path };
                if (RmRegisterResources(handle, (uint)resources.Length, resources, 0, null, 0, null) != 0)
                {
                    return processes;
                }

                uint needed;
                uint count = 0;
                uint rebootReasons;
                // With count 0 and a null array, this call only reports the required entry count
                // in needed.
                var result = RmGetList(handle, out needed, ref count, null, out rebootReasons);
                // A result of 0 here means no process holds the file; any other code also leaves
                // the list empty.
                if (result == ErrorMoreData)
                {
                    var infos = new RmProcessInfo[needed];
                    count = needed;
                    // Processes can start between the two calls, so this call may fail again; that
                    // also gives an empty list.
                    result = RmGetList(handle, out needed, ref count, infos, out rebootReasons);
                    if (result != 0)
                    {
                        return processes;
                    }

                    // The second call sets count to the number of entries it actually filled.
                    for (var i = 0; i < count; i++)
                    {
                        try
                        {
                            processes.Add(Process.GetProcessById(infos[i].Process.dwProcessId));
                        }
                        catch (ArgumentException)
                        {
                            // the process has exited meanwhile
                        }
                    }
                }
            }
            finally
            {
                RmEndSession(handle);
            }
        }
        catch (Exception)
        {
            // no Restart Manager here: report no locking processes
        }

        return processes;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct RmUniqueProcess
    {
        public int dwProcessId;

        public System.Runtime.InteropServices.ComTypes.FILETIME ProcessStartTime;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct RmProcessInfo
    {
        public RmUniqueProcess Process;

        /// <summary>
        /// ByValTStr inlines a fixed UTF-16 buffer, so the managed layout matches the native
        /// RM_PROCESS_INFO.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CchRmMaxAppName + 1)]
        public string strAppName;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CchRmMaxSvcName + 1)]
        public string strServiceShortName;

        public int ApplicationType;

        public uint AppStatus;

        public uint TSSessionId;

        [MarshalAs(UnmanagedType.Bool)]
        public bool bRestartable;
    }

    /// <summary>
    /// Every Restart Manager function returns a Win32 error code, 0 on success.
    /// </summary>
    [DllImport("rstrtmgr.dll", CharSet = CharSet.Unicode)]
    private static extern int RmStartSession(out uint pSessionHandle, int dwSessionFlags, string strSessionKey);

    [DllImport("rstrtmgr.dll")]
    private static extern int RmEndSession(uint pSessionHandle);

    [DllImport("rstrtmgr.dll", CharSet = CharSet.Unicode)]
    private static extern int RmRegisterResources(
        uint pSessionHandle,
        uint nFiles,
        string[] rgsFilenames,
        uint nApplications,
        RmUniqueProcess[] rgApplications,
        uint nServices,
        string[] rgsServiceNames);

    [DllImport("rstrtmgr.dll")]
    private static extern int RmGetList(
        uint dwSessionHandle,
        out uint pnProcInfoNeeded,
        ref uint pnProcInfo,
        [In, Out] RmProcessInfo[] rgAffectedApps,
        out uint lpdwRebootReasons);
}
