/*
 * Windows process helpers built on WMI and user32. BringWindowToFront shows and focuses the main
 * window of a running process; if the process has none, it recurses into the children found by
 * GetChildProcesses and stops at the first that succeeds. GetChildProcesses queries Win32_Process
 * by parent id and leaves out children that exit before they can be opened. KillWithChildProcesses
 * works depth-first, so descendants are killed before their parent.
 */
namespace BelnoFen.Launcher.Core.Services
{
   using System;
   using System.Collections.Generic;
   using System.Diagnostics;
   using System.Management;
   using System.Runtime.InteropServices;

   public static class ProcessExtensions
   {
      private const int SW_SHOW = 5;

      private const int SW_SHOWDEFAULT = 10;

      [DllImport("user32.dll")]
      private static extern bool SetForegroundWindow(IntPtr hWnd);

      [DllImport("user32.dll", SetLastError = true)]
      private static extern bool ShowWindowAsync(IntPtr windowHandle, int nCmdShow);

      public static bool BringWindowToFront(Process process)
      {
         if (process.HasExited)
         {
            // process isn't running anymore
            return false;
         }

         var mainWindowHandle = process.MainWindowHandle;
         // A process without a main window reports a zero handle, and in that case its child
         // processes are searched instead.
         if (mainWindowHandle != IntPtr.Zero)
         {
            ShowWindowAsync(mainWindowHandle, SW_SHOWDEFAULT);
            ShowWindowAsync(mainWindowHandle, SW_SHOW);
            SetForegroundWindow(mainWindowHandle);
            return true;
         }

         // not found in main process - check child processes
         foreach (var childProcess in GetChildProcesses(process))
         {
            // The search is depth-first, so the first descendant that has a window gets focus and
            // its remaining siblings are not tried.
            if (BringWindowToFront(childProcess))
            {
               return true;
            }
         }

         return false;
      }

      public static IEnumerable<Process> GetChildProcesses(this Process process)
      {
         var children = new List<Process>();
         var mos = new ManagementObjectSearcher(
            string.Format("Select * From Win32_Process Where ParentProcessID={0}", process.Id));
         foreach (ManagementObject mo in mos.Get())
         {
            try
            {
               children.Add(Process.GetProcessById(Convert.ToInt32(mo["ProcessID"])));
            }
            catch (ArgumentException)
            {
               // the child has exited between the WMI query and this call
            }
         }

         return children;
      }

      public static void KillWithChildProcesses(Process existingProcess)
      {
         foreach (var childProcess in GetChildProcesses(existingProcess))
         {
            // The recursion reaches every descendant, so grandchildren are killed before their
            // parents.
            KillWithChildProcesses(childProcess);
         }

         existingProcess.Kill();
      }
   }
}
