/*
 * Starts the editor. It hooks global handlers for unhandled exceptions, shows a splash screen,
 * creates the local application folder and text logger, then reads the command-line arguments for
 * a debug switch, a pair of communication channel paths and a file to open. The main window is
 * created only when the splash screen closes. Plugins load only after model data has loaded and
 * the license check passes. These two events can arrive in either order, so _loadPluginsPending
 * records a plugin load requested before the window exists, and the splash-closing handler carries
 * it out. An unhandled exception is logged once, then the user is told, offered a save if the
 * model is modified, and the app shuts down with exit code -1.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Aml.Editor.IPC;
using Aml.Editor.Logger;
using Aml.Editor.Util;
using Aml.Editor.ViewModels;
using Aml.Editor.ViewModels.Communication;
using MessageBox = System.Windows.MessageBox;

namespace Aml.Editor;

/// <summary>
/// Interaction logic for App.xaml
/// </summary>
public partial class App
{
    /// <summary>
    /// Lets only the first unhandled exception be reported; later calls return at once.
    /// </summary>
    private static bool _exceptionRaised;
    private MainWindow _mainWindow;
    /// <summary>
    /// Set when model data finishes loading before the main window exists; read and cleared in
    /// SplashScreen_Closing.
    /// </summary>
    private bool _loadPluginsPending;

    /// <summary>
    /// The static constructor attaches both handlers once, before any instance startup code runs.
    /// </summary>
    static App()
    {
        AppDomain.CurrentDomain.UnhandledException +=
            (_, ex) => LogUnhandledException((Exception)ex.ExceptionObject, "AppDomain.CurrentDomain.UnhandledException");
        TaskScheduler.UnobservedTaskException +=
            (_, ex) => LogUnhandledException(ex.Exception, "TaskScheduler.UnobservedTaskException");
    }

    public App()
    {
        InitializeComponent();
        // The UI culture is forced to English, both as the default for new threads and for the
        // current thread.
        var culture = CultureInfo.CreateSpecificCulture("en");
        CultureInfo.DefaultThreadCurrentUICulture = culture;
        Thread.CurrentThread.CurrentUICulture = culture;

    }

    protected override void OnStartup(StartupEventArgs e)
    {
        try
        {
            base.OnStartup(e);

            var splashScreen = new SplashScreen();
            splashScreen.Closing += SplashScreen_Closing;
            splashScreen.Show();

            // The folder must exist before LogManager is created on it.
            var appFolder = AMLUtils.AutomationMLEditorLocalApplicationFolder;

            if (!Directory.Exists(appFolder))
            {
                Directory.CreateDirectory(appFolder);
            }

            LoggerService.SetTextLogger(new LogManager(appFolder));

            var fileLoadProcessed = false;

            // Subscribed before the arguments are read, because they may set LoadFilePath.
            MainViewModel.Instance.MessageViewModel.StartData.ModelDataLoaded += OnModelDataLoaded;

            for (var i = 0; i < e.Args.Length; i++)
            {
                if (string.IsNullOrEmpty(e.Args[i]))
                {
                    continue;
                }

                if (e.Args[i] == "--debug" && !Debugger.IsAttached)
                {
                    Debugger.Launch();
                    continue;
                }

                // A connection string is followed by the client path and then the server path, and
                // both increments skip over them. Example: for args "conn a b x.aml", i=0 reads a
                // and b, and the next pass reads x.aml at i=3.
                if (CommunicationChannel.IsConnectionString(e.Args[i]))
                {
                    var clientChannelPath = e.Args[i + 1];
                    var serverChannelPath = e.Args[i + 2];
                    i++;
                    i++;
                    MainViewModel.Instance.Communication = new CommunicationViewModel(serverChannelPath, clientChannelPath);
                    continue;
                }

                // Only the first argument that names an existing file is loaded; other paths are
                // skipped.
                if (fileLoadProcessed)
                {
                    continue;
                }

                var fileName = e.Args[i];

                if (!File.Exists(fileName))
                {
                    continue;
                }

                fileLoadProcessed = true;
                MainViewModel.Instance.LoadFilePath = fileName;
            }
        }
        catch (Exception exception)
        {
            // Startup errors are logged but not rethrown.
            var logger = LoggerService.GetTextLogger();
            logger?.WriteLog(LogLevel.Fatal, "Unhandled exception: " + exception.StackTrace + exception.InnerException?.StackTrace);
        }
    }

    private async void SplashScreen_Closing(object sender, EventArgs e)
    {
        _mainWindow = new MainWindow();
        _mainWindow.Show();

        if (_loadPluginsPending)
        {
            _loadPluginsPending = false;
            _mainWindow.LoadPluginsAsync().ConfigureAwait(false);
        }

        await MainViewModel.Instance.DownloadResources().ConfigureAwait(false);
    }

    private async void OnModelDataLoaded(object sender, EventArgs e)
    {
        // If the license check fails, a message is shown on the UI thread, the window closes and
        // the app shuts down without loading plugins.
        Licensing.CheckLicense(false, out _);
        if (!Licensing.LicenseIsValid)
        {
            Current.Dispatcher.Invoke(new Action(
                delegate
                {
                    _ = MessageBox.Show("No license could be found. The editor will be terminated!",
                        "AMLEditor", MessageBoxButton.OK, MessageBoxImage.Stop);
                    _mainWindow?.Close();
                    Current.Shutdown();
                }));
            return;
        }

        await Current.Dispatcher.BeginInvoke(new Action(
            delegate
            {
                // The window does not exist yet, so the plugin load is left for
                // SplashScreen_Closing.
                if (_mainWindow == null)
                {
                    _loadPluginsPending = true;
                    return;
                }

                _mainWindow.LoadPluginsAsync().ConfigureAwait(false);
            }));
    }

    private static void LogUnhandledException(Exception exception, string sender)
    {
        if (_exceptionRaised)
        {
            return;
        }

        try
        {
            // Set before any work, so a failure while reporting cannot start a second report.
            _exceptionRaised = true;
            var logger = LoggerService.GetTextLogger();

            // Without a logger, nothing is shown and the app is not shut down here.
            if (logger == null)
            {
                return;
            }

            StringBuilder error = new();
            var name = Assembly.GetExecutingAssembly().GetName();
            _ = error.AppendLine($"Unhandled exception in {name.Name} v{name.Version}");
            _ = error.AppendLine("An error protocol is saved in the Application Log file: ");
            _ = error.AppendLine($"{LoggerService.LogFile}.");

            logger.WriteLog(LogLevel.Fatal, exception.Message);
            logger.WriteLog(LogLevel.Fatal, exception.StackTrace);

            if (exception.InnerException != null)
            {
                logger.WriteLog(LogLevel.Fatal, exception.InnerException.Message);
                logger.WriteLog(LogLevel.Fatal, exception.InnerException.StackTrace);
            }

            // With unsaved changes, Yes runs Save As before the shutdown, and No shuts down
            // without saving.
            if (MainViewModel.Instance.IsModified)
            {
                _ = error.AppendLine("Do you want to save your changes? The application shuts down!");
                var result = MessageBox.Show(error.ToString(), "Unexpected error", MessageBoxButton.YesNo, MessageBoxImage.Error);

                if (result == MessageBoxResult.Yes)
                {
                    MainViewModel.Instance.SaveAsCommand.Execute(null);
                }

                Current.Shutdown(-1);
                return;
            }

            // ServiceNotification shows the box on the active desktop even when no window of the
            // app is active.
            _ = MessageBox.Show(error.ToString(), "Unexpected error", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK, MessageBoxOptions.ServiceNotification);
            Current.Shutdown(-1);
        }
        catch
        {
            // ignored
        }
    }
}
