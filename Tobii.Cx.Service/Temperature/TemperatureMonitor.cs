/*
 * Polls the board's chassis temperature on a timer and logs a warning when a reading comes within
 * one degree of the shutdown limit that applies. The limits, the thermal mode and the mounted-mode
 * permission arrive as board event replies and are cached in fields. Readings are ignored until
 * both limits have arrived as positive values. Handlers are subscribed before the initial settings
 * are requested, and the timer fires only after Start.
 */
using System;
using System.Threading;
using Tobii.Cx.Common;
using Tobii.Cx.Common.Events;
using Tobii.Cx.Service.PowerBoard;

namespace Tobii.Cx.Service.Temperature
{
    public class TemperatureMonitor
    {
        private readonly Timer _updateBoardTemperatureTimer;
        private readonly PowerBoard.PowerBoard _powerBoard;
        private ThermalManagementMode _mode;
        private bool _mountedModeAllow;
        /// <summary>
        /// -1 means no limit has arrived yet; OnTemperatureCompleted skips readings while either
        /// limit is not positive.
        /// </summary>
        private int _portableLimit = -1;
        private int _mountedLimit = -1;

        public TemperatureMonitor(PowerBoard.PowerBoard powerBoard)
        {
            _powerBoard = powerBoard;
            SubscribeToPowerBoardEvents();
            InitialRefreshSettings();
            // Created with no schedule, so nothing polls until Start is called.
            _updateBoardTemperatureTimer = new Timer(UpdateBoardTemperatureTimerCallback);
        }

        public void Start()
        {
            _updateBoardTemperatureTimer.Change(10000, 10000); // every 10 seconds, first after 10 seconds
        }

        public void Stop()
        {
            // The timer stays alive but stops firing.
            _updateBoardTemperatureTimer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        private void SubscribeToPowerBoardEvents()
        {
            if (_powerBoard != null)
            {
                _powerBoard.Subscribe<PowerBoardEventArgs>(PowerBoardEvent.ChassiTemperature, OnTemperatureCompleted);
                _powerBoard.Subscribe<PowerBoardEventArgs>(PowerBoardEvent.ThermalManagementMode, OnThermalManagementModeCompleted);
                _powerBoard.Subscribe<PowerBoardEventArgs>(PowerBoardEvent.MountedModeAllow, OnMountedModeAllowCompleted);
                _powerBoard.Subscribe<PowerBoardEventArgs>(PowerBoardEvent.ShutdownTemperatureLimits, OnShutdownTemperatureLimitsCompleted);
            }
            else
            {
                Log.Warn("Cannot monitor temperature, power board was null");
            }
        }

        private void InitialRefreshSettings()
        {
            if (_powerBoard == null)
            {
                return;
            }
            _powerBoard.RefreshSetting(PowerBoardSetting.ShutdownTemperatureLimits);
            _powerBoard.RefreshSetting(PowerBoardSetting.ThermalManagementMode);
            _powerBoard.RefreshSetting(PowerBoardSetting.MountedModeAllow);
        }

        /// <summary>
        /// Only sends a request; the reading arrives later through OnTemperatureCompleted.
        /// Exceptions are caught because this runs on a thread-pool thread, where an unhandled one
        /// would end the process. With a null board, the NullReferenceException is logged here on
        /// every tick.
        /// </summary>
        private void UpdateBoardTemperatureTimerCallback(object state)
        {
            try
            {
                _powerBoard.RefreshSetting(PowerBoardSetting.ChassiTemperature);
            }

            catch (Exception ex)
            {
                Log.Warn("Failed to refresh temperature setting.", ex);
            }
        }

        private void OnMountedModeAllowCompleted(object sender, PowerBoardEventArgs args)
        {
            if (args.Success && args is IntEventArgs)
            {
                // Mounted mode counts as allowed only when the value equals
                // PowerBoardSafetySettings.MountedModeAllowValue. Any other value sets it false; a
                // failed reply leaves the previous value.
                _mountedModeAllow = ((IntEventArgs)args).Value == PowerBoardSafetySettings.MountedModeAllowValue;
            }
        }

        private void OnThermalManagementModeCompleted(object sender, PowerBoardEventArgs args)
        {
            if (args.Success && args is ThermalManagementModeEventArgs)
            {
                _mode = ((ThermalManagementModeEventArgs)args).Mode;
            }
        }

        private void OnShutdownTemperatureLimitsCompleted(object sender, PowerBoardEventArgs args)
        {
            if (args.Success && args is ShutdownTemperatureLimitsEventArgs)
            {
                _portableLimit = ((ShutdownTemperatureLimitsEventArgs)args).PortableValue;
                _mountedLimit = ((ShutdownTemperatureLimitsEventArgs)args).MountedValue;
            }
        }

        /// <summary>
        /// The mounted limit applies only when mounted mode is both allowed and active; otherwise
        /// the portable limit does. Example: with limits of 70 portable and 60 mounted, allowed and
        /// in Mounted mode, the limit is 60 and readings of 59 or more log a warning. If either
        /// condition is false, warnings start at 69. This method only logs and does not act on the
        /// board.
        /// </summary>
        private void OnTemperatureCompleted(object sender, PowerBoardEventArgs args)
        {
            if (args.Success && args is TemperatureEventArgs && _portableLimit > 0 && _mountedLimit > 0)
            {
                int chassiTemperature = ((TemperatureEventArgs)args).ChassiTemperature;
                int shutdownLimit = _portableLimit;
                if (_mountedModeAllow && _mode == ThermalManagementMode.Mounted)
                {
                    shutdownLimit = _mountedLimit;
                }

                if (chassiTemperature >= shutdownLimit - 1)
                {
                    Log.WarnFormat("The current temperature ({0}) is close to shutdown limit ({1})", chassiTemperature, shutdownLimit);
                }
            }
        }
    }
}
