/*
 * Hosts the service logic under the Windows service control manager. OnStart runs
 * ServiceLogic.ServiceWorkerMethod on a dedicated thread. OnStop asks that thread to exit and
 * aborts it if it has not ended within 50 ms. Power, session and shutdown notifications are passed
 * to the same ServiceLogic instance.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.ServiceProcess;
using Tobii.Cx.Common;

namespace Tobii.Cx.Service
{
    public class TobiiCxService : ServiceBase
    {
        private Thread _workerThread;
        private readonly ServiceLogic _serviceLogic = new ServiceLogic();

        public TobiiCxService()
        {
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainUnhandledException;
            // A new thread is started when there is none, or when the previous one never started
            // or has stopped; the state is tested as a bit mask.
            if (_workerThread == null || (_workerThread.ThreadState & (ThreadState.Unstarted | ThreadState.Stopped)) != 0)
            {
                _workerThread = new Thread(_serviceLogic.ServiceWorkerMethod);
                _workerThread.Start(); 
            }
        }

        /// <summary>
        /// Logs the exception and then each inner exception in turn, outermost first; an object
        /// that is not an Exception is not logged.
        /// </summary>
        private void CurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if (e.ExceptionObject is Exception)
            {
                for (Exception exception = e.ExceptionObject as Exception; exception != null; exception = exception.InnerException)
                {
                    Log.Fatal("Unhandled exception in service", exception);
                }
            }
        }

        protected override void OnStop()
        {
            _serviceLogic.Stop();

            // Wait for thread to finish
            if (_workerThread != null && _workerThread.IsAlive)
            {
                _workerThread.Join(50);
            }

            // If thread is still running terminate it
            if (_workerThread != null && _workerThread.IsAlive)
            {
                // Abort raises ThreadAbortException in the worker, whose catch logs it and whose
                // finally block closes the hosts.
                _workerThread.Abort();
            }

            _workerThread = null;

            ExitCode = 0;
        }

        protected override void OnShutdown()
        {
            base.OnShutdown();
            _serviceLogic.OnShutdown();
        }

        protected override bool OnPowerEvent(PowerBroadcastStatus powerStatus)
        {
            _serviceLogic.OnPowerEvent(powerStatus);

            return base.OnPowerEvent(powerStatus);
        }

        protected override void OnSessionChange(SessionChangeDescription changeDescription)
        {
            base.OnSessionChange(changeDescription);
            _serviceLogic.OnSessionChange(changeDescription);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                if (components != null)
                    components.Dispose();

            base.Dispose(disposing);
        }

        private IContainer components;

        /// <summary>
        /// Both flags must be true before the service starts, or the control manager does not call
        /// OnPowerEvent and OnSessionChange.
        /// </summary>
        private void InitializeComponent()
        {
            this.CanHandlePowerEvent = true;
            CanHandleSessionChangeEvent = true;

            this.ServiceName = "Tobii Cx Service";
        }
    }
}
