/*
 * Duplex WCF clients copy only the service operations these tests call, and they keep the
 * service's contract names and namespaces so that the net.tcp messages match. EventSink receives
 * the callbacks of both APIs on any thread and keeps them in one locked list. Open connects a sink
 * to an endpoint without security. LogCapture adds a log4net memory appender to the service's
 * repository root and removes it when disposed.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using log4net.Appender;
using log4net.Repository.Hierarchy;
using Tobii.Cx.Common;

namespace TobiiCxService.Tests
{
    // Clients' copies of the service's contracts: only the operations the tests call.

    [ServiceContract(Namespace = "Tobii.Cx.Service", Name = "ICxPowerBoardApi", CallbackContract = typeof(IPowerBoardEvents))]
    public interface IPowerBoardClient
    {
        /// <summary>
        /// The Namespace and Name on the contract must match the service's, and the utility
        /// contract keeps the WCF default namespace.
        /// </summary>
        [OperationContract]
        void Subscribe();

        [OperationContract]
        void SetAudioChannel(AudioChannel channel);

        [OperationContract]
        void SetFanMode(FanMode mode);
    }

    public interface IPowerBoardEvents
    {
        /// <summary>
        /// One-way, so the service does not wait on the client while raising an event.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void TransmittEvent(PowerBoardEventArgs eventToTransmitt);
    }

    [ServiceContract(Namespace = "http://tempuri.org/", Name = "ICxUtilityApi", CallbackContract = typeof(IUtilityEvents))]
    public interface IUtilityClient
    {
        [OperationContract]
        string ServerVersion();

        [OperationContract]
        void AddSessionStayAliveApplication(string applicationName, string executablePath);

        [OperationContract]
        void Subscribe();
    }

    public interface IUtilityEvents
    {
        [OperationContract(IsOneWay = true)]
        void SessionStayAliveApplicationChanged(EventArgs eventToTransmitt);
    }

    /// <summary>Receives the events of both APIs.</summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    public class EventSink : IPowerBoardEvents, IUtilityEvents
    {
        /// <summary>
        /// Every access inside this class locks the list itself, because callbacks can arrive on
        /// several threads at once.
        /// </summary>
        public readonly List<object> Received = new List<object>();

        public void TransmittEvent(PowerBoardEventArgs eventToTransmitt)
        {
            lock (Received) Received.Add(eventToTransmitt);
        }

        public void SessionStayAliveApplicationChanged(EventArgs eventToTransmitt)
        {
            lock (Received) Received.Add(eventToTransmitt);
        }

        public bool Has(Predicate<object> match)
        {
            // Exists runs under the lock, so a callback cannot add to the list while it is being
            // searched.
            lock (Received) return Received.Exists(match);
        }

        public static T Open<T>(EventSink sink, int port, string name)
        {
            // The sink becomes the callback instance for the channel, and SecurityMode.None must
            // agree with the service's binding.
            var factory = new DuplexChannelFactory<T>(new InstanceContext(sink), new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://localhost:" + port + "/" + name));
            return factory.CreateChannel();
        }
    }

    /// <summary>The service's log messages while it is attached.</summary>
    public sealed class LogCapture : IDisposable
    {
        private readonly MemoryAppender _appender = new MemoryAppender();
        /// <summary>
        /// The repository is the one that holds the assembly of the Log class, so only messages
        /// logged through it are captured.
        /// </summary>
        private readonly Hierarchy _hierarchy = (Hierarchy)log4net.LogManager.GetRepository(typeof(Tobii.Cx.HWConfigurationTool.Logging.Log).Assembly);

        public LogCapture()
        {
            _hierarchy.Root.AddAppender(_appender);
        }

        public bool Contains(string text)
        {
            // The message is matched as a substring of each rendered message in the events
            // captured so far.
            return Array.Exists(_appender.GetEvents(), e => e.RenderedMessage.Contains(text));
        }

        public void Dispose()
        {
            // Removing the appender stops it from collecting messages after the test ends.
            _hierarchy.Root.RemoveAppender(_appender);
        }
    }
}
