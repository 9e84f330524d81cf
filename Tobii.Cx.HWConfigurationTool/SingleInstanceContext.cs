namespace Tobii.Cx.HWConfigurationTool
{
    using System;

    using Microsoft.VisualBasic.ApplicationServices;
    using Tobii.Cx.HWConfigurationTool.Logging;

    using System.Diagnostics.CodeAnalysis;
    using System.Linq;

    /// <summary>
    /// Uses the Visual Basic single-instance service so a later launch passes its arguments to the
    /// running process and does not start a second WPF application.
    /// </summary>
    internal abstract class SingleInstanceContext : WindowsFormsApplicationBase
    {
        protected new class Log : Logging.Log { }	// Hides the inherited WindowsFormsApplicationBase.Log property.
        private ApplicationBase _application;	// Actual instance of the application.

        protected abstract ApplicationBase CreateApplicationInstance();

        protected override bool OnStartup(StartupEventArgs e)
        {
            // Logging is set up before the application object exists, so failures while creating
            // it can still be logged.
            this.GlobalInitialize();

            bool create = false;
            try
            {
                this._application = this.CreateApplicationInstance();
                create = true;
            }
            catch (Exception ex)
            {
                Log.Fatal("Failed to create application instance", ex);
            }

            if (create)
            {
                this._application.LoadApplicationResources();
                // Run blocks until the WPF application exits.
                this._application.Run();
            }

            // False means the Windows Forms base never starts its own message loop; WPF's Run has
            // already done all the work.
            return false;
        }

        protected override void OnStartupNextInstance(StartupNextInstanceEventArgs e)
        {
            base.OnStartupNextInstance(e);

            // Null when creating the application failed, and in that case the arguments are
            // dropped.
            if (this._application != null)
            {
                // A client program was started while the application was already running.
                // Forward the program arguments to the running application.
                Log.Debug("Forwarding program arguments to the running instance");
                try
                {
                    // Forwarding happens on the thread that receives the next-instance notice;
                    // ShowWindow moves the work to the UI thread.
                    this._application.ParseArguments(true, e.CommandLine.ToArray());
                }
                catch (Exception ex)
                {
                    Log.Error("Forwarding of program arguments failed", ex);
                }
            }
        }

        /// <summary>
        /// Handles global initialization of the client application.
        ///
        /// Must be called before any application object is created.
        /// </summary>
        protected virtual void GlobalInitialize()
        {
        }

    }

    class ApplicationSingleInstanceContext : SingleInstanceContext
    {
        public ApplicationSingleInstanceContext()
        {
            // Without this flag each launch would start an independent process and no arguments
            // would be forwarded.
            this.IsSingleInstance = true;
        }

        protected override ApplicationBase CreateApplicationInstance()
        {
            return new Application();
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Any exception is ok, we can not do anything about it.")]
        protected override void GlobalInitialize()
        {
            try
            {
                // Any logging setup failure is swallowed, so the tool runs without logs instead of
                // failing to start.
                Log.Configure("C-Series Hardware Options");
                Log.Info("Logging initialized.");
            }
            catch
            {
                // Do nothing.
                // No reason to crash the application if logging cannot be initialized.
            }
        }
    }
}
