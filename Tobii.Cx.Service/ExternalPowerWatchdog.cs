/*
 * Watches the powerboard's external power setting and, when it reports Off, sets it back to Auto
 * and stores the settings. Init must be called once to subscribe and to request the current value,
 * so the first check happens without waiting for a change. At most three restore attempts are made
 * per instance, and the counter is never reset.
 */
using System;
using Tobii.Cx.Common;
using Tobii.Cx.Common.Constants;
using Tobii.Cx.Common.Events;
using Tobii.Cx.Service.PowerBoard;

namespace Tobii.Cx.Service
{
    /// <summary>
    /// Monitors the external power. If it is turned off find out why.
    /// </summary>
    public class ExternalPowerWatchdog
    {
        private const int MaximumNumberOfRetries = 3;
        private readonly PowerBoard.PowerBoard _powerBoardProxy;
        /// <summary>
        /// Counts restore attempts, not confirmed restores; once it reaches the maximum, every
        /// later event is ignored.
        /// </summary>
        private int _numberOfRetries;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="powerBoardProxy">PowerBoard proxy.</param>
        public ExternalPowerWatchdog(PowerBoard.PowerBoard powerBoardProxy)
        {
            _powerBoardProxy = powerBoardProxy;
        }

        /// <summary>
        /// Initialize the ExternalPowerWatchdog.
        /// </summary>
        public void Init()
        {
            // With a null proxy nothing is subscribed, so the watchdog stays inactive.
            if (_powerBoardProxy != null)
            {
                _powerBoardProxy.Subscribe<PowerBoardEventArgs>(PowerBoardEvent.event_ExternalPower, OnExternalPowerChanged);
                _powerBoardProxy.RefreshSetting(PowerBoardSetting.setting_ExternalPower);
            }
        }

        private void OnExternalPowerChanged(object sender, PowerBoardEventArgs args)
        {
            // Failed reports and argument types other than ExternalPowerEventArgs are ignored.
            if (_numberOfRetries < MaximumNumberOfRetries && args.Success && args is ExternalPowerEventArgs)
            {
                if (((ExternalPowerEventArgs) args).Value == (int) ConfigurationConstants.ExternalPowerMode.Off)
                {
                    Log.Warn("External power was off, attempting to restore auto mode.");
                    _powerBoardProxy.SetExternalPowerEnabled((short) ConfigurationConstants.ExternalPowerMode.Auto);
                    _powerBoardProxy.StoreSettings();
                    // Incremented as soon as the request is sent, so three Off reports use up
                    // every attempt even if each restore succeeded.
                    _numberOfRetries++;
                }
                else if (_numberOfRetries > 0 && ((ExternalPowerEventArgs) args).Value == (int) ConfigurationConstants.ExternalPowerMode.Auto)
                {
                    // Only logged after at least one restore attempt, and again on each later Auto
                    // report while attempts remain.
                    Log.Info("External power is now restored to auto mode.");
                }
            }
        }
    }
}
