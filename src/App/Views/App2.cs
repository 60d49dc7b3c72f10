/*
 * Boots the WPF application. It registers the logger, UI dispatcher and dialog services, hooks
 * assembly resolution, and lets command-line arguments handled by InterceptLauncherLink end
 * startup early. It then requires SingleInstance.Start to succeed, touches the settings service
 * and shows MainWindow2. The services are registered first because every later step, including the
 * exit and exception handlers, reaches them through AppServices. On exit the logger is disposed.
 * An unhandled UI-thread exception shows its text in a message and then shuts the application
 * down.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace App.Views
{
    public sealed partial class App2 : Application
    {
        /// <summary>
        /// Captured once. OnCurrentDomainAssemblyResolve returns it for every failed assembly load
        /// except Ionic.Zip.Reduced.
        /// </summary>
        private readonly System.Reflection.Assembly entryAssembly = System.Reflection.Assembly.GetEntryAssembly();

        /// <summary>
        /// Sets up the services, handles the update commands, keeps to one running copy (a second
        /// start hands its arguments to the first and exits), then loads the settings and shows the
        /// main window, which opens the login page or the dashboard.
        /// </summary>
        private void OnApplicationStartup(object sender, StartupEventArgs e)
        {
            AppServices.SetLogger(new FileLogger("Logs"));
            AppServices.SetDispatcher(new UiDispatcher(this.Dispatcher));
            AppServices.SetDialogs(new OverlayManager());
            // Registered before the launcher-link handling, so assembly loads triggered by those
            // paths already go through the handler.
            AppDomain.CurrentDomain.AssemblyResolve += this.OnCurrentDomainAssemblyResolve;

            // Every path that returns true has already requested shutdown, so returning here only
            // skips creating the main window.
            if (this.InterceptLauncherLink(e))
            {
                return;
            }

            if (!SingleInstance.Start())
            {
                AppServices.GetDialogs().ShutdownApplication();
                return;
            }

            // The settings are read when the service is first used.
            _ = LauncherSettingsService.Instance;

            this.MainWindow = new MainWindow2();
            this.MainWindow.Show();
        }

        private void OnApplicationExit(object sender, ExitEventArgs e)
        {
            // dispose logger
            AppServices.GetLogger()?.Dispose();
        }

        private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            var dialogs = AppServices.GetDialogs();
            var message = LocalizedStrings.LocalizedText34()
                          + Environment.NewLine
                          + e.Exception?.ToString();
            // The message joins a localized lead-in with the full exception text, and stays empty
            // after the newline when the exception is null.
            dialogs.ShowMessage(LocalizedStrings.LocalizedText33(), message, null, ResourceStrings.Get(-2135200687), true);

            // Marking the exception handled stops WPF's default crash behaviour; shutdown is then
            // requested explicitly.
            e.Handled = true;
            AppServices.GetDialogs().ShutdownApplication();
        }

        private System.Reflection.Assembly OnCurrentDomainAssemblyResolve(object sender, ResolveEventArgs args)
        {
            // An ordinal substring match is used, and null reports the load as unresolved. Any
            // other name gets the entry assembly, whether or not it contains the requested type.
            if (args.Name.IndexOf("Ionic.Zip.Reduced", StringComparison.Ordinal) >= 0)
            {
                return null;
            }

            return this.entryAssembly;
        }

        private bool InterceptLauncherLink(StartupEventArgs e)
        {
            if (e.Args.Length == 0)
            {
                return false;
            }

            // The literal is matched anywhere in the arguments. After waiting up to 20000 ms (20
            // s) for a local instance to exit, a timeout logs and shuts down; otherwise false lets
            // normal startup continue.
            if (e.Args.Any(arg => arg == "as must die"))
            {
                if (!SingleInstance.WaitForExit(20000, ConnectionType.Local))
                {
                    AppServices.GetLogger().Log(ResourceStrings.Get(-2135213722), LogLevel.Info);
                    AppServices.GetDialogs().ShutdownApplication();
                    return true;
                }

                return false;
            }

            // This branch and the next read e.Args[1], so they need at least two arguments.
            if (e.Args[0] == ResourceStrings.Get(-2135213785))
            {
                if (!SingleInstance.WaitForExit(20000, ConnectionType.Local))
                {
                    AppServices.GetLogger().Log(ResourceStrings.Get(-2135213722), LogLevel.Info);
                    AppServices.GetDialogs().ShutdownApplication();
                    return true;
                }

                // This branch claims the single-instance slot itself, ignoring the result, before
                // copying and launching. It always ends this process.
                SingleInstance.Start();
                SetupLauncher.CopyAndLaunch(e.Args[1]);
                AppServices.GetDialogs().ShutdownApplication();
                return true;
            }

            if (e.Args[0] == ResourceStrings.Get(-2135213769))
            {
                if (!SingleInstance.WaitForExit(20000, ConnectionType.Local))
                {
                    AppServices.GetLogger().Log(ResourceStrings.Get(-2135213722), LogLevel.Info);
                    AppServices.GetDialogs().ShutdownApplication();
                    return true;
                }

                // Unlike the branch above, this one falls through and returns false, so normal
                // startup continues after the reset.
                SetupLauncher.DeleteFileAndReset(e.Args[1]);
            }

            return false;
        }
    }
}
