/*
 * Drives application startup and shutdown. OnStartup first hooks the dispatcher and app-domain
 * exception handlers and logs a system summary. It then exits the process if the single-instance
 * check fails, configures the data, license and app modules, ensures a saved GUID app id and
 * applies the theme accent before the base startup runs. Crash reporting is configured and pending
 * crashes are sent last, awaited without blocking the UI. The single-instance helper lives as long
 * as the App and is disposed in OnExit, while the logger and dispatcher helper are set once in the
 * static constructor.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Threading;
using Velvotro.Interfaces;
using Velvotro.License;
using MahApps.Metro;
using Microsoft.HockeyApp;
using NLog;
using Velvotro.Core;
using Application = System.Windows.Application;

namespace Velvotro
{
    public partial class App : Application
    {
        private static readonly Logger Log;
        private readonly SingleInstanceHelper _singleInstanceHelper;
        private readonly AppTasksManager _tasksManager;

        static App()
        {
            Log = LogManager.GetCurrentClassLogger();
            // Binds the MVVM Light dispatcher helper to the thread that first touches App, which
            // is the UI thread, before any instance code runs.
            DispatcherHelper.Initialize();
        }

        public App()
        {
            _singleInstanceHelper = new SingleInstanceHelper();
            _tasksManager = new AppTasksManager();
        }

        /// <summary>
        /// Async void lets the final await run without blocking startup; every step before it runs
        /// synchronously in the order shown, and exceptions after the await surface on the
        /// dispatcher.
        /// </summary>
        protected override async void OnStartup(StartupEventArgs e)
        {
            // Handlers are attached first so that failures in any later step are logged.
            SubscriptionOnAppUnhandledExceptions();

            Log.Debug("App is starting." + GetSystemInfo());

            // Exits before modules are configured, so a second copy touches no settings or
            // services.
            UniquenessLaunchControl();
            Configure();
            // Resolves ISettingsService from SimpleIoc.Default, so it must run after Configure.
            LoadAppID();

            LoadXamlStyles();
            base.OnStartup(e);

            await InitializeCrashReporting();
        }

        private void SubscriptionOnAppUnhandledExceptions()
        {
            DispatcherUnhandledException += App_DispatcherUnhandledException;
            AppDomain.CurrentDomain.UnhandledException += OnCurrentDomainUnhandledException;
        }

        private static async Task InitializeCrashReporting()
        {
            HockeyClient.Current.Configure(GetHockeyappID());
            await HockeyClient.Current.SendCrashesAsync(true);
        }

        private static void LoadXamlStyles()
        {
            ThemeManager.AddAccent("Icons8Theme",
                new Uri("pack://application:,,,/Velvotro;component/Resources/Icons8Theme.xaml"));

            var appStyle = ThemeManager.DetectAppStyle(Current);
            // Item1 of the detected style is the current base theme; keeping it changes only the
            // accent, to the one registered just above.
            ThemeManager.ChangeAppStyle(Current, ThemeManager.GetAccent("Icons8Theme"), appStyle.Item1);
        }

        private static void LoadAppID()
        {
            var settings = SimpleIoc.Default.GetInstance<ISettingsService>();
            Guid parsedId;

            // A missing or malformed id, such as null or "abc", fails TryParse and is replaced by
            // a new saved GUID, so later launches reuse the same id.
            if (!Guid.TryParse(settings.AppId, out parsedId))
            {
                settings.AppId = Guid.NewGuid().ToString();
                settings.Save();
            }

            Icons8Core.AppID = settings.AppId;
        }

        private void UniquenessLaunchControl()
        {
            if (!_singleInstanceHelper.Init())
            {
                Log.Debug("Another instance of app is running. Shutdown");
                // Environment.Exit ends the process at once with code 1, without going through
                // OnExit.
                Environment.Exit(1);
            }
        }

        private static string GetHockeyappID()
        {
            return "YOUR_HOCKEYAPP_APP_ID";
        }

        private static string GetSystemInfo()
        {
            var appInfo = new StringBuilder();

            // Free space comes from the drive whose name starts with the same letter as the
            // executing assembly's path, or 0 if none matches. It is then integer-divided by
            // 1024^3, so 53,687,091,200 bytes gives 50 and anything under 1 GiB gives 0.
            appInfo.AppendLine()
                .AppendLine("App Version: " + Icons8Assembly.Version)
                .AppendLine("System: " + Environment.OSVersion)
                .AppendLine("Is64BitOperatingSystem: " + Environment.Is64BitOperatingSystem)
                .AppendLine("Is64BitProcess: " + Environment.Is64BitProcess)
                .AppendLine("ProcessorCount: " + Environment.ProcessorCount)
                .AppendLine("CLR version: " + Environment.Version)
                .AppendLine("Free HDD: " +
                    (DriveInfo.GetDrives()
                        .FirstOrDefault(d => d.Name[0] == Assembly.GetExecutingAssembly().Location[0])?.AvailableFreeSpace ?? 0)/
                                  (1024*1024*1024) + "Gb");
            return appInfo.ToString();
        }

        private static void Configure()
        {
            // Modules are configured in array order, so a module that relies on another's setup
            // must come after it.
            var modules = new IConfigurable[]
            {
                new Data.DataModule(),
                new License.LicenseModule(),
                new AppModule(),
            };

            foreach (var module in modules)
            {
                module.Configure();
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            Log.Debug("App is going to exit");
            // Releases what the helper's Init acquired at startup.
            _singleInstanceHelper.Dispose();
            base.OnExit(e);
        }

        private static void OnCurrentDomainUnhandledException(object sender,
            UnhandledExceptionEventArgs unhandledExceptionEventArgs)
        {
            var exception = unhandledExceptionEventArgs.ExceptionObject as Exception;
            // ExceptionObject is typed as object and may not be an Exception; the fallback still
            // records whether the runtime is terminating.
            if (exception != null)
            {
                Log.Error(exception, "Unhandled exception occured. IsTerminating: '{0}'",
                    unhandledExceptionEventArgs.IsTerminating);
            }
            else
            {
                Log.Error("Unhandled exception occured. IsTerminating: '{0}'",
                    unhandledExceptionEventArgs.IsTerminating);
            }
        }

        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Marking the exception handled keeps the dispatcher and app running after it is
            // logged.
            e.Handled = true;
            if (e.Exception != null)
            {
                Log.Error(e.Exception, "Unhandled exception occured");
            }
            else
            {
                Log.Error("Unhandled exception occured");
            }
        }
    }
}
