/*
 * Runs the service worker on its own thread in two ways. With CX_SERVER_DUMMY set, the worker must
 * idle without touching the board or opening its APIs. Run normally through RunningService, its
 * Dispose must close the APIs and the board's port again.
 */
using System;
using System.Threading;
using Tobii.Cx.Service;
using Xunit;
using Board = PowerBoardStandIn.PowerBoardStandIn;

namespace TobiiCxService.Tests
{
    /// <summary>Starting and stopping the service: a collection of its own, so no other service runs.</summary>
    public class LifecycleTests
    {
        [Fact]
        public void InDummyModeTheServiceIdlesWithoutBoardOrApis()
        {
            // The board that is current before the start shows that the dummy service opened no
            // other.
            var opened = Board.Current;
            Environment.SetEnvironmentVariable("CX_SERVER_DUMMY", "1");
            try
            {
                var logic = new ServiceLogic();
                var worker = new Thread(logic.ServiceWorkerMethod);
                worker.Start();
                // The worker gets a second to fail or to open something before the checks run.
                Thread.Sleep(1000);

                Assert.True(worker.IsAlive);
                Assert.Null(ServiceLogic.PowerBoardProxy);
                Assert.Same(opened, Board.Current);
                Assert.DoesNotContain(RunningService.ApiPorts, RunningService.IsListening);

                logic.Stop();
                Assert.True(worker.Join(5000));
            }
            finally
            {
                // Setting null removes the variable, so later tests start the real service.
                Environment.SetEnvironmentVariable("CX_SERVER_DUMMY", null);
            }
        }

        [Fact]
        public void StoppingTheServiceClosesTheApisAndThePort()
        {
            var service = new RunningService();
            var board = Board.Current;
            Assert.True(board.IsOpen);

            service.Dispose();

            Assert.False(board.IsOpen);
            Assert.Null(ServiceLogic.PowerBoardProxy);
            // The listeners may close after Dispose returns, so the port check is polled.
            Assert.True(RunningService.WaitFor(() => !Array.Exists(RunningService.ApiPorts, RunningService.IsListening)));
        }
    }
}
