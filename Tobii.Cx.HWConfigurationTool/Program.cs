/*
 * Names the STA main thread, then runs the application through a single-instance context that
 * receives the command-line arguments.
 */
namespace Tobii.Cx.HWConfigurationTool
{
    using System;

    static class Program
    {
        /// <summary>
        /// The main function for the application.
        /// </summary>
        [STAThread]
        internal static void Main(string[] args)
        {
            System.Threading.Thread.CurrentThread.Name = "HWO_STAThread";
            var applicationContext = new ApplicationSingleInstanceContext();
            applicationContext.Run(args);
        }
    }
}
