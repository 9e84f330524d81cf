/*
 * Runs a derived application's startup and shutdown hooks on top of WPF. OnStartup calls
 * Initialize and then ParseArguments as a first launch; a failure in either is logged, reported in
 * an error box and shuts the application down with exit code -1. OnExit runs CleanUp after the
 * base handler and logs its failures instead of rethrowing them. Dispatcher exceptions are logged
 * and marked handled, so the application keeps running.
 */
namespace Tobii.Cx.HWConfigurationTool
{
    using System;
    using System.Windows;

    using Tobii.Cx.HWConfigurationTool.Logging;

    public class ApplicationBase : System.Windows.Application
    {
        public ApplicationBase()
        {
            this.DispatcherUnhandledException += Application_DispatcherUnhandledException;
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            Log.Debug("Starting Application instance");

            try
            {
                // Initialize runs first, so whatever it sets up is in place before arguments are
                // handled and a window may be shown.
                this.Initialize();

                this.ParseArguments(false, e.Args);
            }
            catch (Exception ex)
            {
                Log.Error("Failure in Application.OnStartup", ex);

                string text = "An error occurred during initialization, please check log files for error information.";
                string caption = "Internal Error";
                try
                {
                    // FindResource throws for a missing key, and the cast throws for a non-string
                    // value; either leaves the English defaults in place, or a localized text with
                    // the default caption.
                    text = (string) Current.FindResource("Notification_InitError");
                    caption = (string) Current.FindResource("Notification_InternalError");
                }
                catch
                {
                }

                // A resource found but empty falls back to fixed text and caption together.
                if (string.IsNullOrEmpty(text))
                {
                    text = "Failed to start the application";
                    caption = "Internal Error";
                }

                MessageBox.Show(text, caption, MessageBoxButton.OK, MessageBoxImage.Error);
                this.Shutdown(-1);
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);

            try
            {
                this.CleanUp();
            }
            catch (Exception ex)
            {
                Log.Error("Failure in application OnExit", ex);
            }
        }

        private static void Application_DispatcherUnhandledException(
            object sender, 
            System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            Log.Fatal("Unhandled exception in Dispatcher", e.Exception);

            // Don't handle the exception or the application will close.
            // Hopefully it will not misbehave.
            e.Handled = true;
        }

        protected virtual void Initialize()
        {
        }

        protected virtual void CleanUp()
        {
        }

        public virtual void ParseArguments(bool isForwarding, string[] args)
        {
        }

        public virtual void LoadApplicationResources()
        {
        }

        protected void LoadResourceDictionary(string resourceFile)
        {
            // The relative Uri resolves against the application's location, and a dictionary
            // merged later wins on duplicate keys.
            ResourceDictionary resources = new ResourceDictionary { Source = new Uri(resourceFile, UriKind.Relative) };
            this.Resources.MergedDictionaries.Add(resources);
        }
    }
}
