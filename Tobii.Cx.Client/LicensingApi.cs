using System;
using System.Collections.Generic;
using System.ServiceModel;
using Tobii.Cx.Common.Licenses;
using Tobii.Cx.HWConfigurationTool.Logging;

namespace Tobii.Cx.Client
{
    /// <summary>
    /// The client of the service's licensing API. Handlers given to Subscribe receive the
    /// service's licence-changed events on WCF threads while the client is connected.
    /// </summary>
    public class LicensingApi
    {
        private static readonly LicensingApi _instance = new LicensingApi();

        private readonly ServiceChannel<ICxLicensingApi> _connection = new ServiceChannel<ICxLicensingApi>("CxLicensingApi");

        private event EventHandler<LicenseEventArgs> LicenseChanged;

        private LicensingApi()
        {
        }

        public static LicensingApi Instance
        {
            get { return _instance; }
        }

        public bool IsConnected
        {
            get { return _connection.IsConnected; }
        }

        /// <summary>Opens the channel and subscribes to licence changes; throws when the service cannot be reached.</summary>
        public void Connect()
        {
            _connection.Open(new EventSink(this));
            try
            {
                _connection.Channel.Subscribe();
            }
            catch
            {
                _connection.Close();
                throw;
            }
        }

        public void Disconnect()
        {
            try
            {
                if (_connection.IsConnected)
                {
                    _connection.Channel.UnSubscribe();
                }
            }
            catch (Exception e)
            {
                Log.Warn("Failed to unsubscribe from the licence events.", e);
            }
            _connection.Close();
        }

        /// <summary>Adds a handler for licence changes; it stays for the life of the process, across reconnections.</summary>
        public void Subscribe(EventHandler<LicenseEventArgs> handler)
        {
            LicenseChanged += handler;
        }

        public bool DeviceEnabled(LicHardwareFlags which)
        {
            return _connection.Channel.DeviceEnabled(which);
        }

        public List<LicenseListData> GetLicenseData()
        {
            return _connection.Channel.GetLicenseData();
        }

        /// <summary>Adds a licence code; false when the code is refused.</summary>
        public bool AddLicense(string license)
        {
            return _connection.Channel.AddLicense(license);
        }

        public bool IsTrying
        {
            get { return _connection.Channel.IsTrying(); }
        }

        /// <summary>The days left of the trial.</summary>
        public int TrialTimeLeft
        {
            get { return _connection.Channel.TrialTimeLeft(); }
        }

        private void OnLicenseChanged(LicenseEventArgs e)
        {
            var handler = LicenseChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Reentrant, UseSynchronizationContext = false)]
        private sealed class EventSink : ICxLicensingCallBack
        {
            private readonly LicensingApi _owner;

            public EventSink(LicensingApi owner)
            {
                _owner = owner;
            }

            public void LicenseChanged(LicenseEventArgs eventToTransmitt)
            {
                try
                {
                    _owner.OnLicenseChanged(eventToTransmitt);
                }
                catch (Exception e)
                {
                    Log.Error("Failed to handle a licence event.", e);
                }
            }
        }
    }
}
