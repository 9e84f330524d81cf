using System;
using System.ServiceModel;
using Tobii.Cx.HWConfigurationTool.Logging;

namespace Tobii.Cx.Client
{
    /// <summary>The client of the service's utility API.</summary>
    public class UtilityApi
    {
        private static readonly UtilityApi _instance = new UtilityApi();

        private readonly ServiceChannel<ICxUtilityApi> _connection = new ServiceChannel<ICxUtilityApi>("CxUtilityApi");

        private UtilityApi()
        {
        }

        public static UtilityApi Instance
        {
            get { return _instance; }
        }

        public bool IsConnected
        {
            get { return _connection.IsConnected; }
        }

        /// <summary>Opens the channel; throws when the service cannot be reached.</summary>
        public void Connect()
        {
            _connection.Open(new EventSink());
        }

        public void Disconnect()
        {
            _connection.Close();
        }

        /// <summary>Asks the service to watch the application and start it again in the user's session.</summary>
        public void AddSessionStayAliveApplication(string applicationName, string executablePath)
        {
            _connection.Channel.AddSessionStayAliveApplication(applicationName, executablePath);
        }

        /// <summary>The client does not subscribe; an event that still arrives is only logged.</summary>
        [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Reentrant, UseSynchronizationContext = false)]
        private sealed class EventSink : ICxUtilityCallBack
        {
            public void SessionStayAliveApplicationChanged(EventArgs eventToTransmitt)
            {
                Log.Debug("Session stay-alive applications changed.");
            }
        }
    }
}
