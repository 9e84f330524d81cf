using System;
using System.ServiceModel;
using System.Threading.Tasks;
using Tobii.Cx.HWConfigurationTool.Logging;

namespace Tobii.Cx.Client
{
    /// <summary>
    /// One duplex channel to one of the service's APIs. The address and binding come from the
    /// client endpoint of the calling program's App.config named endpointName.
    /// </summary>
    internal sealed class ServiceChannel<TChannel> where TChannel : class
    {
        /// <summary>
        /// On Mono, Close on a duplex channel can hang; after this long the channel is aborted.
        /// </summary>
        private static readonly TimeSpan CloseTimeout = TimeSpan.FromSeconds(2);

        private readonly string _endpointName;
        private readonly object _lock = new object();
        private DuplexChannelFactory<TChannel> _factory;
        private TChannel _channel;

        public ServiceChannel(string endpointName)
        {
            _endpointName = endpointName;
        }

        public bool IsConnected
        {
            get
            {
                var channel = _channel as ICommunicationObject;
                return channel != null && channel.State == CommunicationState.Opened;
            }
        }

        /// <summary>
        /// The open channel; throws when there is none, so a call made while disconnected fails
        /// as a call to a lost service does.
        /// </summary>
        public TChannel Channel
        {
            get
            {
                var channel = _channel;
                if (channel == null)
                {
                    throw new InvalidOperationException("Not connected to the service endpoint " + _endpointName + ".");
                }
                return channel;
            }
        }

        /// <summary>
        /// Opens a new channel whose events go to callback, dropping any earlier one. Throws when
        /// the service cannot be reached, leaving nothing open.
        /// </summary>
        public void Open(object callback)
        {
            lock (_lock)
            {
                Close();
                var factory = new DuplexChannelFactory<TChannel>(new InstanceContext(callback), _endpointName);
                try
                {
                    var channel = factory.CreateChannel();
                    ((ICommunicationObject)channel).Open();
                    _factory = factory;
                    _channel = channel;
                }
                catch
                {
                    factory.Abort();
                    throw;
                }
            }
        }

        public void Close()
        {
            lock (_lock)
            {
                var channel = _channel as ICommunicationObject;
                var factory = _factory;
                _channel = null;
                _factory = null;
                if (channel != null)
                {
                    CloseOrAbort(channel);
                }
                if (factory != null)
                {
                    // Its only channel is closed or aborted already.
                    factory.Abort();
                }
            }
        }

        /// <summary>
        /// Closes on another thread and aborts when that fails or does not end in time.
        /// </summary>
        private void CloseOrAbort(ICommunicationObject channel)
        {
            try
            {
                if (channel.State == CommunicationState.Opened)
                {
                    if (Task.Run(() => channel.Close(CloseTimeout)).Wait(CloseTimeout))
                    {
                        return;
                    }
                    Log.WarnFormat("Closing the channel to {0} timed out, aborting it.", _endpointName);
                }
            }
            catch (Exception e)
            {
                Log.Warn("Closing the channel to " + _endpointName + " failed, aborting it.", e);
            }
            channel.Abort();
        }
    }
}
