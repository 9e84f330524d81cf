/*
 * Entry point: hands one service instance to the Windows service control manager.
 */
using System.ServiceProcess;

namespace Tobii.Cx.Service
{
    internal static class TobiiCxServiceMain
    {
        private static void Main()
        {
            ServiceBase.Run(new TobiiCxService());
        }
    }
}
