using System;
using System.Net.Sockets;
using System.Threading;
using Tobii.Cx.Client;
using Tobii.Cx.Service;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tobii.Cx.Client.Tests
{
    /// <summary>
    /// The service's worker started in-process against the power-board stand-in; the clients are
    /// disconnected before it stops.
    /// </summary>
    public sealed class RunningService : IDisposable
    {
        public static readonly int[] ApiPorts = { 8751, 8752, 8753 };

        private readonly ServiceLogic _logic = new ServiceLogic();
        private readonly Thread _worker;

        public RunningService()
        {
            // Built before the service's threads start: Mono's channel factories read the types of
            // every loaded assembly and fail on a serializer assembly still being emitted.
            new System.Xml.Serialization.XmlSerializer(typeof(Tobii.Cx.Common.Settings.PowerBoardSettings));
            _worker = new Thread(_logic.ServiceWorkerMethod) { IsBackground = true };
            _worker.Start();
            Assert.True(WaitFor(() => Array.TrueForAll(ApiPorts, IsListening) && ServiceLogic.SafetySettings != null),
                "the service did not open its APIs");
        }

        public void Dispose()
        {
            CxApi.Instance.Disconnect();
            LicensingApi.Instance.Disconnect();
            UtilityApi.Instance.Disconnect();
            _logic.Stop();
            _worker.Join(10000);
        }

        public static bool IsListening(int port)
        {
            try
            {
                using (var client = new TcpClient())
                {
                    client.Connect("localhost", port);
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }

        public static bool WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 100; i++)
            {
                if (condition())
                {
                    return true;
                }
                Thread.Sleep(100);
            }
            return condition();
        }
    }

    [CollectionDefinition("Service")]
    public class ServiceCollection : ICollectionFixture<RunningService>
    {
    }
}
