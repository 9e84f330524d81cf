/*
 * Runs a WCF duplex service that passes client requests for power-board hardware (LEDs, LCD,
 * audio, fan, radios, EEPROM, firmware) to the proxy held by ServiceLogic, and pushes events back
 * to subscribed clients. Nearly every operation checks the proxy for null, calls it, and on an
 * exception logs it and broadcasts an info-message event instead of failing the call. Subscribers
 * sit in one static list that all instances share, guarded by a static lock. TransmittEvents hands
 * each event to a thread-pool thread that calls every listener and drops any that throw. Radio
 * setters check the licence and force radios off while flight mode is on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;

using Tobii.Cx.Common;
using Tobii.Cx.Common.Events;
using Tobii.Cx.Common.Licenses;
using Tobii.Cx.Common.Settings;
using Tobii.Cx.Service.PowerBoard;
using Tobii.Cx.Win32;

namespace Tobii.Cx.Service
{
    /// <summary>
    /// API controlling functionality related to the power board
    /// </summary>
    [ServiceBehavior(ConcurrencyMode = ConcurrencyMode.Reentrant)]
    public class CxPowerBoardApi: ICxPowerBoardApi
    {
        /// <summary>
        /// Proxy for the power board
        /// </summary>
        readonly PowerBoard.PowerBoard _proxy;


        /// <summary>
        /// Static, so every service instance and the static broadcast methods share one set of
        /// subscriber callback channels. It is read and changed only while holding lockObj.
        /// </summary>
        private static readonly List<ICxPowerBoardCallBack> _eventListeners;  
        /// <summary>
        /// Guards every access to _eventListeners: Subscribe, UnSubscribe and the whole broadcast
        /// loop. A subscribe or unsubscribe that arrives during a broadcast waits until every
        /// listener has been called.
        /// </summary>
        private static readonly object lockObj;

        /// <summary>
        /// Runs once, before any instance is created or any static member is used, so both shared
        /// fields exist before the first Subscribe or TransmittEvents.
        /// </summary>
        static CxPowerBoardApi()
        {
            lockObj = new object();
            _eventListeners = new List<ICxPowerBoardCallBack>();
        }

        /// <summary>
        /// Captures the proxy once per instance. It may be null, and every operation below checks
        /// for that before touching it.
        /// </summary>
        public CxPowerBoardApi()
        {
            // Reads the static ServiceLogic.PowerBoardProxy at construction time, so a proxy that
            // appears later is not picked up by instances already built.
            _proxy = ServiceLogic.PowerBoardProxy;

            if (_proxy == null)
            {
                // A missing proxy is only logged and reported here. Construction still succeeds,
                // and each later call logs its own error and returns.
                Log.Error("CxPowerBoardApi: Powerboard not available (is null).");
                // Goes through the static broadcast, so it reaches only clients already subscribed
                // when the queued dispatch runs, not the client whose call created this instance
                // unless it subscribed earlier.
                FireInfoMessageEvent(
                    "Cx_Server_CxPowerBoardApi_Powerboard_Not_Available",
                    "Error:Powerboard not available.",
                    InfoSeverity.Error);
            }
        }

        #region Subscription and broadcasting methods 

        /// <summary>
        /// Method for a client to subscribe to events
        /// </summary>
        public void Subscribe()
        {
            // Checking and adding must happen under the same lock as the broadcast, or the list
            // could change while OnTransmittEvents enumerates it.
            lock (lockObj)
            {
                // OperationContext.Current is the context of the WCF call in progress, so this is
                // the channel back to the client that called Subscribe. It exists only inside a
                // service operation on a duplex contract.
                var callback = OperationContext.Current.GetCallbackChannel<ICxPowerBoardCallBack>();
                // Prevents duplicates, so a client that subscribes twice still gets each event
                // only once.
                if (!_eventListeners.Contains(callback))
                {
                    // The callback object's ToString is logged, which lets a later UnSubscribe or
                    // delivery-failure log line be matched to this entry.
                    Log.DebugFormat("CxPowerBoardApi.Subscribe: add listener {0}.", callback);
                    _eventListeners.Add(callback);
                }
            }
        }

        /// <summary>
        /// Method for a client to unsubscribe from events
        /// </summary>
        public void UnSubscribe()
        {
            // Same lock as Subscribe and the broadcast, so removal never runs during enumeration.
            lock (lockObj)
            {
                // Resolves the caller's own callback channel, which Contains then compares against
                // the channels stored by Subscribe.
                var callback = OperationContext.Current.GetCallbackChannel<ICxPowerBoardCallBack>();
                // The membership result is kept and logged, so an UnSubscribe from a client that
                // never subscribed shows up as false in the log and otherwise does nothing.
                var contains = _eventListeners.Contains(callback);
                Log.DebugFormat("CxPowerBoardApi.UnSubscribe: remove listener {0}, {1}.", callback, contains);
                if (contains)
                {
                    // Removes the single matching entry; Subscribe's duplicate check means there
                    // is at most one.
                    _eventListeners.Remove(callback);
                }
            }
        }

        /// <summary>
        /// Send events to subscriber
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="eventData">Event data</param>
        public static void TransmittEvents(object sender, PowerBoardEventArgs eventData)
        {
            // Wraps OnTransmittEvents in a delegate so it can be started asynchronously.
            EventHandler<PowerBoardEventArgs> handler = OnTransmittEvents;
            // BeginInvoke queues the broadcast on a thread-pool thread and returns at once, so the
            // calling operation does not wait on network callbacks to clients. Nothing receives a
            // result or exception back, and two quick calls may be delivered in either order.
            handler.BeginInvoke(sender, eventData, null, null);
        }

        /// <summary>
        /// Does the actual delivery, usually on the thread-pool thread started by TransmittEvents.
        /// It holds the lock for the whole loop, so a slow listener delays every other broadcast
        /// and any subscribe or unsubscribe.
        /// </summary>
        public static void OnTransmittEvents(object sender, PowerBoardEventArgs eventData)
        {
            lock (lockObj)
            {
                // Failed listeners are gathered here and removed after the loop, because removing
                // from a List while foreach is enumerating it would throw
                // InvalidOperationException.
                var removeList = new List<ICxPowerBoardCallBack>();
                // A null eventData is logged as an empty event ID rather than being dereferenced.
                // It is still passed on to each listener.
                Log.DebugFormat("CxPowerBoardApi.OnTransmittEvents: listener count: {0}, Event: {1}", _eventListeners.Count, eventData != null ? eventData.ID.ToString() : string.Empty);
                foreach (var eventListener in _eventListeners)
                {
                    // Each listener gets its own try, so one broken client does not stop delivery
                    // to the rest.
                    try
                    {
                        // Calls the client over its WCF callback channel; a closed or faulted
                        // client channel surfaces here as an exception.
                        eventListener.TransmittEvent(eventData);
                    }
                    catch (Exception e)
                    {
                        // Any exception counts as a dead listener. There is no retry, so a client
                        // dropped this way gets no further events until it calls Subscribe again.
                        Log.Warn("TransmittEvents: Failed to send event to a listener: " + eventListener, e);
                        // Only marks the listener here; the actual removal happens after the loop.
                        removeList.Add(eventListener);
                    }
                }
                
                // Runs after enumeration has finished, still inside the lock. This is the only
                // place where listeners are removed without UnSubscribe.
                foreach (var eventListner in removeList)
                {
                    // Example: with listeners A, B and C where B throws, A and C receive the event
                    // and the list ends as A and C.
                    _eventListeners.Remove(eventListner);
                }
            }
        }


        /// <summary>
        /// Transmitt event showing info message.
        /// </summary>
        /// <param name="messageKey">Message key - ex "Cx_Server_CxPowerBoardApi_Powerboard_Exception"</param>
        /// <param name="text">Text to be displayed</param>
        /// <param name="severity">Info, warn or error</param>
        private static void FireInfoMessageEvent(string messageKey, string text, InfoSeverity severity)
        {
            // Short form used for conditions not tied to a proxy exception: the source is the bare
            // class name and the description is empty.
            var data = new InfoMessageEventArgs(messageKey, text, severity, "CxPowerBoardApi", "");
            // Sent with a null sender, since the static context has no instance to pass.
            TransmittEvents(null, data);
        }

        /// <summary>
        /// Transmitt event showing info message.
        /// </summary>
        /// <param name="messageKey">Message key - ex "Cx_Server_CxPowerBoardApi_Powerboard_Exception"</param>
        /// <param name="text">Text to be displayed</param>
        /// <param name="severity">Info, warn or error</param>
        /// <param name="method">Access method that generated the message</param>
        /// <param name="description">Description (might be exception message)</param>
        private static void FireInfoMessageEvent(string messageKey, string text, InfoSeverity severity, string method, string description)
        {
            // The method name is appended to the source, for example "CxPowerBoardApi:SetFanMode",
            // and the description is usually the exception message. This lets clients tell which
            // operation failed.
            var data = new InfoMessageEventArgs(messageKey, text, severity, "CxPowerBoardApi:" + method, description);
            TransmittEvents(null, data);
        }

        #endregion

        #region Settings methods (from client)

        /// <summary>
        /// Refresh selected settings with values from EEPROM
        /// </summary>
        /// <param name="setting">Enumerated (short) value for setting - denotes EEPROM address</param>
        public void RefreshSetting(PowerBoardSetting setting)
        {
            // A null proxy is only logged here, with no info event; clients were already told once
            // by the constructor.
            if (_proxy == null)
            {
                Log.Error("RefreshSetting: No PowerboardProxy (null)");
                return;
            }
            try
            {
                // The setting's enum value selects the EEPROM entry, per the parameter doc; this
                // method does no mapping of its own.
                _proxy.RefreshSetting(setting);
            }
            catch (Exception e)
            {
                // Proxy exceptions are swallowed here: the WCF call returns normally, and a client
                // learns of the failure only through the info-message event, and only if it has
                // subscribed.
                Log.Error("RefreshSetting: Exception in PowerboardProxy", e);
                FireInfoMessageEvent(
                    "Cx_Server_CxPowerBoardApi_Powerboard_Exception", 
                    "Error:Exception in Powerboard proxy.",
                    InfoSeverity.Error,
                    "RefreshSetting",
                    e.Message);
            }

        }


        /// <summary>
        /// Refresh all settings
        /// </summary>
        /// <param name="fromEEProm">true - read current settings from Power board</param>
        public void RefreshAllSettings(bool fromEEProm)
        {
            // Same null guard as the other operations. When it returns, the settings-file step
            // below is skipped too.
            if (_proxy == null)
            {
                Log.Error("RefreshAllSettings: No PowerboardProxy (null)");
                return;
            }
            try
            {
                // The flag chooses whether the proxy reads the current values from the board.
                _proxy.RefreshAllSettings(fromEEProm);
            }
            catch (Exception e)
            {
                // Logged and reported, but the method goes on to the settings-file step, which
                // runs whether or not the board refresh succeeded.
                Log.Error("RefreshAllSettings: Exception in PowerboardProxy", e);
                FireInfoMessageEvent(
                    "Cx_Server_CxPowerBoardApi_Powerboard_Exception",
                    "Error:Exception in Powerboard proxy.",
                    InfoSeverity.Error,
                    "RefreshAllSettings",
                    e.Message);
            }
            
            // Also look in Powerboard settings file in order to get values
            try
            {
                // The wireless flight-mode and GSM states are taken from the settings file, not
                // from the EEPROM refresh above, and are re-announced to clients.
                PowerBoardSettings fileSettings = _proxy.SettingsInFile;
                // A null file object means no stored settings. In that case no flight-mode or GSM
                // event is sent, and only a warning is logged.
                if (fileSettings != null)
                {
                    // The completion helpers do more than report. SetFlightModeEnabledCompleted
                    // writes the flag to the proxy, stores the file and broadcasts;
                    // SetGsmEnabledCompleted stores the file again and broadcasts, so the file is
                    // written twice.
                    SetFlightModeEnabledCompleted(fileSettings.WirelessState.FlightModeState);
                    SetGsmEnabledCompleted(fileSettings.WirelessState.GsmState);
                }
                else
                {
                    Log.Warn("No CxService settings file found.");
                }
            }
            catch (Exception e2)
            {
                // Unlike proxy failures above, a failure reading or applying the file is only
                // logged; no info event reaches clients.
                Log.Error("RefreshAllSettings: Exception in settings file.", e2);
                return;
            }

        }

        /// <summary>
        /// Refresh settings
        /// </summary>
        /// <param name="fromEEProm">true - read from EEProm, false - send to EEProm</param>
        /// <param name="settings">List of settings for read- or write operation</param>
        public void RefreshSettings(bool fromEEProm, IList<PowerBoardSetting> settings)
        {
            // A null proxy returns before either step, so the settings-file step is also skipped.
            if (_proxy == null)
            {
                Log.Error("RefreshSettings: No PowerboardProxy (null)");
                return;
            }
            try
            {
                // Per the parameter doc, true reads the listed settings from the EEPROM and false
                // writes them to it. The list is passed through unchanged.
                _proxy.RefreshSettings(fromEEProm, settings);
            }
            catch (Exception e)
            {
                Log.Error("RefreshSettings: Exception in PowerboardProxy", e);
                FireInfoMessageEvent(
                    "Cx_Server_CxPowerBoardApi_Powerboard_Exception",
                    "Error:Exception in Powerboard proxy.",
                    InfoSeverity.Error,
                    "RefreshSettings",
                    e.Message);
            }

            // Also look in Powerboard settings file in order to get values
            try
            {
                // Same file-based re-announcement as in RefreshAllSettings. It runs even if the
                // proxy call above threw, and sends a flight-mode and a GSM event each time the
                // file exists.
                PowerBoardSettings fileSettings = _proxy.SettingsInFile;
                if (fileSettings != null)
                {
                    SetFlightModeEnabledCompleted(fileSettings.WirelessState.FlightModeState);
                    SetGsmEnabledCompleted(fileSettings.WirelessState.GsmState);
                }
                else
                {
                    Log.Warn("No CxService settings file found.");
                }
            }
            catch (Exception e2)
            {
                // Logged only, with no event to clients, the same as in RefreshAllSettings.
                Log.Error("RefreshSettings: Exception in settings file.", e2);
                return;
            }
        }



        /// <summary>
        /// Set LED color/blink
        /// </summary>
        /// <param name="led">LED to set</param>
        /// <param name="value">LED state</param>
        public void SetRgbLedValue(RgbLedId led, RgbLedState value)
        {
            // Plain pass-through, like most setters below: null guard, proxy call, and any
            // exception turned into an info event tagged with this method's name.
            if (_proxy == null)
            {
                Log.Error("SetRgbLedValue: No PowerboardProxy (null)");
                return;
            }
            try
            {
                // The LED and state values are forwarded as given; this layer does no range or
                // combination checks.
                _proxy.SetRgbLedValue(led, value);
            }
            catch (Exception e)
            {
                Log.Error("SetRgbLedValue: Exception in PowerboardProxy", e);
                FireInfoMessageEvent(
                    "Cx_Server_CxPowerBoardApi_Powerboard_Exception",
                    "Error:Exception in Powerboard proxy.",
                    InfoSeverity.Error,
                    "SetRgbLedValue",
                    e.Message);
            }
        }

        /// <summary>
        /// Set backlight level.
        /// </summary>
        /// <param name="level">On,Off or Manual level control.</param>
        public void SetLcdBacklight(LcdBacklightLevel level)
        {
            if (_proxy == null)
            {
                Log.Error("SetLcdBacklight: No PowerboardProxy (null)");
                return;
            }
                     
            try
            {
                // The level is forwarded as is; any effect on the parameters set through
                // SetLcdBacklightLevelParameters is up to the proxy.
                _proxy.SetLcdBacklight(level);
            }
            catch (Exception e)
            {
                Log.Error("SetLcdBacklight: Exception in PowerboardProxy", e);
                FireInfoMessageEvent(
                    "Cx_Server_CxPowerBoardApi_Powerboard_Exception",
                    "Error:Exception in Powerboard proxy.",
                    InfoSeverity.Error,
                    "SetLcdBacklight",
                    e.Message);
            }
        }


        /// <summary>
        /// Set backlight level parameters.
        /// </summary>
        /// <param name="parameters">Backlight level parameters</param>
        public void SetLcdBacklightLevelParameters(LcdBacklightLevelParameters parameters)
        {
            if (_proxy == null)
            {
                Log.Error("SetLcdBacklightLevelParameters: No PowerboardProxy (null)");
                return;
            }
            try
            {
                // The parameter object is passed through by reference; it is not checked or copied
                // here.
                _proxy.SetLcdBacklightLevelParameters(parameters);
            }
            catch (Exception e)
            {
                Log.Error("SetLcdBacklightLevelParameters: Exception in PowerboardProxy", e);
                FireInfoMessageEvent(
                    "Cx_Server_CxPowerBoardApi_Powerboard_Exception",
                    "Error:Exception in Powerboard proxy.",
                    InfoSeverity.Error,
                    "SetLcdBacklightLevelParameters",
                    e.Message);
            }
        }


        /// <summary>
        /// Set LCD mode, might effect the physical mode
        /// </summary>
        /// <param name="mode">LCD mode</param>
        public void SetLcdMode(LcdMode mode)
        {
            if (_proxy == null)
            {
                Log.Error("SetLcdMode: No PowerboardProxy (null)");
                return;
            }
            try
            {
                // Forwarded unchanged; as the summary notes, the proxy may change the physical
                // display mode as a result.
                _proxy.SetLcdMode(mode);
            }
            catch (Exception e)
            {
                Log.Error("SetLcdMode: Exception in PowerboardProxy", e);
                FireInfoMessageEvent(
                    "Cx_Server_CxPowerBoardApi_Powerboard_Exception",
                    "Error:Exception in Powerboard proxy.",
                    InfoSeverity.Error,
                    "SetLcdMode",
                    e.Message);
            }
        }


        /// <summary>
        /// Set LCD suspend enabled. If enabled, LCD may get to suspend mode i def conditions.
        /// </summary>
        /// <param name="allowed">Suspend allowed or not.</param>
        public void SetLcdSuspendAllowed(bool allowed)
        {
            if (_proxy == null)
            {
                Log.Error("SetLcdSuspendAllowed: No PowerboardProxy (null)");
                return;
            }
            try
            {
                // Only the permission is forwarded; deciding when the LCD actually suspends is
                // left to the proxy.
                _proxy.SetLcdSuspendAllowed(allowed);
            }
            catch (Exception e)
            {
                Log.Error("SetLcdSuspendAllowed: Exception in PowerboardProxy", e);
                FireInfoMessageEvent(
                    "Cx_Server_CxPowerBoardApi_Powerboard_Exception",
                    "Error:Exception in Powerboard proxy.",
                    InfoSeverity.Error,
                    "SetLcdSuspendAllowed",
                    e.Message);
            }
        }


        /// <summary>
        /// Selects audio channel
        /// </summary>
        /// <param name="channel">Audio channel</param>
        public void SetAudioChannel(AudioChannel channel)
        {
            if (_proxy == null)
            {
                Log.Error("SetAudioChannel: No PowerboardProxy (null)");
                return;
            }
            try
            {
                // Forwarded unchanged; this method does not touch the headphone or inverted-audio
                // settings.
                _proxy.SetAudioChannel(channel);
            }
            catch (Exception e)
            {
                Log.Error("SetAudioChannel: Exception in PowerboardProxy", e);
                FireInfoMessageEvent(
                    "Cx_Server_CxPowerBoardApi_Powerboard_Exception",
                    "Error:Exception in Powerboard proxy.",
                    InfoSeverity.Error,
                    "SetAudioChannel",
                    e.Message);
            }
        }


        /// <summary>
        /// Set audio headphone state
        /// </summary>
        /// <param name="enabled">Enabled state of headphone</param>
        public void SetHeadPhoneOutputEnabled(bool enabled)
        {
            if (_proxy == null)
            {
                Log.Error("SetHeadPhoneOutputEnabled: No PowerboardProxy (null)");
                return;
            }
            try
            {
                // Forwarded unchanged, with no licence or flight-mode check, unlike the radio
                // setters.
                _proxy.SetHeadPhoneOutputEnabled(enabled);
            }
            catch (Exception e)
            {
                Log.Error("SetHeadPhoneOutputEnabled: Exception in PowerboardProxy", e);
                FireInfoMessageEvent(
                    "Cx_Server_CxPowerBoardApi_Powerboard_Exception",
                    "Error:Exception in Powerboard proxy.",
                    InfoSeverity.Error,
                    "SetHeadPhoneOutputEnabled",
                    e.Message);
            }
        }


        /// <summary>
        /// Set flight mode state
        /// </summary>
        /// <param name="enabled">Enabled state of flight mode</param>
        public void SetFlightModeEnabled(bool enabled)
        {
            // A null proxy returns before anything is saved, disabled or broadcast.
            if (_proxy == null)
            {
                Log.Error("SetFlightModeEnabled: No PowerboardProxy (null)");
                return;
            }

            // Always listen to the flightmode request
            _proxy.FlightModeEnabled = enabled;

            // Read after the flag has already been set on the proxy, so the radio setters called
            // below see flight mode in its new state. A null value means there is nowhere to keep
            // or find the saved radio states. This method has no try/catch, so exceptions from the
            // proxy or the setters it calls are not turned into info events here.
            var settings = _proxy.SettingsInFile;

            if ( enabled )
            {
                // Save current settings
                if (settings != null)
                {
                    // Saves the radio states into the settings object before the setters below
                    // switch them off; doing it afterwards would save false for all three. GPS is
                    // not saved.
                    settings.WirelessState.FlightModeReturnState.BluetoothPriorToFlightMode = _proxy.BluetoothEnabled;
                    settings.WirelessState.FlightModeReturnState.GSMPriorToFlightMode = _proxy.GsmEnabled;
                    settings.WirelessState.FlightModeReturnState.WLanPriorToFlightMode = _proxy.WLanEnabled;
                }

                // Request disable of subsystems
                SetBlueToothEnabled(false);
                // With FlightModeEnabled already true, each of these setters would also force its
                // argument to false. Each one runs its own null guard and exception handling, and
                // the GSM call also stores GsmEnabled as false, kills GSM and broadcasts a GSM
                // event.
                SetWLanRfEnabled(false);
                SetGsmEnabled(false); 
                SetGpsEnabled(false);
            }
            else 
            {
                // Restore settings
                if (settings != null)
                {
                    // The proxy flag is now false, so these setters accept true again, though each
                    // still needs its licence. Example: BT on, GSM off, WLAN on saved on entry, so
                    // leaving restores BT on, GSM off (GsmKill runs again) and WLAN on. GPS stays
                    // off, and with no settings object all radios stay as they are.
                    SetBlueToothEnabled(settings.WirelessState.FlightModeReturnState.BluetoothPriorToFlightMode);
                    SetGsmEnabled(settings.WirelessState.FlightModeReturnState.GSMPriorToFlightMode);
                    SetWLanRfEnabled(settings.WirelessState.FlightModeReturnState.WLanPriorToFlightMode);
                }
            }

            // Complete flight mode set
            SetFlightModeEnabledCompleted(enabled);
        }


        /// <summary>
        /// Complete flight mode set
        /// </summary>
        /// <param name="enabled">Enabled state of flight mode</param>
        private void SetFlightModeEnabledCompleted(bool enabled)
        {
            // Sets the flag again, which matters when this is reached from RefreshAllSettings or
            // RefreshSettings, since those set nothing else. It then saves the settings file,
            // including any saved radio states.
            _proxy.FlightModeEnabled = enabled;
            _proxy.StoreSettingsInFile();

            // The event always reports success as true; the third argument is the resulting state.
            TransmittEvents(this, new EnabledEventArgs(PowerBoardEvent.FlightModeEnabled, true, enabled));
        }

        /// <summary>
        /// Set GSM state
        /// </summary>
        /// <param name="enabled">Enabled state of GSM</param>
        public void SetGsmEnabled(bool enabled)
        {
            // Client entry point; passing false means the requested state is also stored as the
            // desired GSM setting.
            SetGsmEnabled( enabled, false );
        }

        /// <summary>
        /// The licensing overload sets the hardware without changing the stored desired state.
        /// Example: called with true and sentFromLicensingApi true, GsmEnabled keeps its stored
        /// value, and GsmIgnite then starts GSM only if that value was already true.
        /// </summary>
        public void SetGsmEnabled(bool enabled, bool sentFromLicensingApi)
        {
            if (_proxy == null)
            {
                Log.Error("SetGsmEnabled: No PowerboardProxy (null)");
                return;
            }

            // If flight mode is on - ensure disabled state.
            if ( _proxy.FlightModeEnabled ) 
            {
                // Flight mode overrides any request to enable. Example: flight mode on and enabled
                // true gives enabled false, stored false (if not from licensing), GsmKill, and an
                // event reporting false.
                if ( enabled ) 
                {
                    // Disable subsystem
                    enabled = false;
                }
            }
            
            // Store desired state 
            if (!enabled || CxLicensingApi.LicenseDeviceEnabled(LicHardwareFlags.Gsm))
            {
                // If this is not a licensing function - store new setting.
                if ( !sentFromLicensingApi )
                {
                    // This stored flag is what GsmIgnite checks before igniting, so it must be
                    // written before GsmIgnite runs below.
                    _proxy.GsmEnabled = enabled;
                }
                
            }

            // Immediately kill GSM if disabled
            if (!enabled)
            {
                // Disabling always reaches the hardware, with no licence check, so GSM can be shut
                // off even when unlicensed.
                GsmKill();
            }
            else
            {
                // GsmIgnite repeats the licence check and checks the stored flag. An unlicensed
                // request was not stored above, and here it only yields a warning event.
                GsmIgnite();
            }

            // Runs on every path past the null guard and broadcasts the requested state (after
            // flight-mode forcing), even if GsmIgnite declined or failed.
            SetGsmEnabledCompleted(enabled);
        }


        /// <summary>
        /// Complete setting GSM state
        /// </summary>
        /// <param name="enabled">Enabled state of GSM</param>
        private void SetGsmEnabledCompleted(bool enabled)
        {
            // Unlike the flight-mode helper, this sets no proxy flag; GsmEnabled is written, if at
            // all, by the caller. It only saves the settings file.
            _proxy.StoreSettingsInFile();

            TransmittEvents(this, new EnabledEventArgs(PowerBoardEvent.GsmEnabled, true, enabled));
        }


        /// <summary>
        /// Set Bluetooth state
        /// </summary>
        /// <param name="enabled">Enabled state of Bluetooth</param>
        public void SetBlueToothEnabled(bool enabled)
        {
            // Client entry point; false marks the call as a normal user request, not a licensing
            // one.
            SetBlueToothEnabled(enabled, false);
        }


        /// <summary>
        /// The flight-mode check runs before the null check, so its condition guards against a null
        /// proxy itself.
        /// </summary>
        public void SetBlueToothEnabled(bool enabled, bool sentFromLicensingApi)
        {
            // If flight mode is on - ensure disabled state.
            if ( _proxy != null && _proxy.FlightModeEnabled ) 
            {
                if ( enabled ) 
                {
                    // Disable subsystem
                    enabled = false;
                }
            }

            // Placed after the forcing step, but the result is the same as checking first, since
            // the forcing step changes nothing when the proxy is null.
            if (_proxy == null)
            {
                Log.Error("SetBlueToothEnabled: No PowerboardProxy (null)");
                return;
            }
            // The licence is checked only when enabling, so turning Bluetooth off is always
            // forwarded. When flight mode has forced enabled to false, this check is skipped as
            // well.
            if (enabled && !CxLicensingApi.LicenseDeviceEnabled(LicHardwareFlags.Bluetooth))
            {
                Log.Info("SetBlueToothEnabled: Not Enabled in license");
                // An unlicensed enable request stops here with a warning-level event and never
                // reaches the proxy.
                FireInfoMessageEvent(
                                "Cx_Server_CxPowerBoardApi_BlueTooth_Not_Available",
                                "Bluetooth not available.",
                                InfoSeverity.Warn);
                return;
            }

            try
            {
                // The licensing flag is handed to the proxy, which decides what it means there;
                // unlike GSM, nothing is stored at this level.
                _proxy.SetBlueToothEnabled( enabled, sentFromLicensingApi);
            }
            catch (Exception e)
            {
                Log.Error("SetBlueToothEnabled: Exception in PowerboardProxy", e);
                FireInfoMessageEvent(
                    "Cx_Server_CxPowerBoardApi_Powerboard_Exception",
                    "Error:Exception in Powerboard proxy.",
                    InfoSeverity.Error,
                    "SetBlueToothEnabled",
                    e.Message);
            }
        }


        /// <summary>
        /// Set GPS state
        /// </summary>
        /// <param name="enabled">Enabled state of GPS</param>
        public void SetGpsEnabled(bool enabled)
        {
            // Client entry point with the licensing flag false.
            SetGpsEnabled(enabled, false);
        }


        /// <summary>
        /// Same order as Bluetooth: flight-mode forcing, null guard, licence check only when
        /// enabling, then forward.
        /// </summary>
        public void SetGpsEnabled(bool enabled, bool sentFromLicensingApi)
        {
            // If flight mode is on - ensure disabled state.
            if ( _proxy != null && _proxy.FlightModeEnabled ) 
            {
                if ( enabled ) 
                {
                    // Disable subsystem
                    enabled = false;
                }
            }

            if (_proxy == null)
            {
                Log.Error("SetGpsEnabled: No PowerboardProxy (null)");
                return;
            }
            // Disabling GPS skips the licence check, which is why flight mode can always switch
            // GPS off.
            if (enabled && !CxLicensingApi.LicenseDeviceEnabled(LicHardwareFlags.Gps))
            {
                Log.Info("SetGpsEnabled: Not Enabled in license");
                FireInfoMessageEvent(
                    "Cx_Server_CxPowerBoardApi_GPS_Not_Available",
                    "GPS not available.",
                    InfoSeverity.Warn);
                return;
            }


            try
            {
                // As with Bluetooth, the licensing flag goes to the proxy, and no desired GPS
                // state is kept here or in the flight-mode saved states.
                _proxy.SetGpsEnabled(enabled, sentFromLicensingApi);
            }
            catch (Exception e)
            {
                Log.Error("SetGpsEnabled: Exception in PowerboardProxy", e);
                FireInfoMessageEvent(
                    "Cx_Server_CxPowerBoardApi_Powerboard_Exception",
                    "Error:Exception in Powerboard proxy.",
                    InfoSeverity.Error,
                    "SetGpsEnabled",
                    e.Message);
            }
        }


        /// <summary>
        /// Set WLAN state
        /// </summary>
        /// <param name="enabled">Enabled state of WLAN</param>
        public void SetWLanRfEnabled(bool enabled)
        {
            // Client entry point with the licensing flag false.
            SetWLanRfEnabled(enabled, false);
        }

        /// <summary>
        /// Same pattern as Bluetooth and GPS: a request to enable while flight mode is on becomes a
        /// disable.
        /// </summary>
        public void SetWLanRfEnabled(bool enabled, bool sentFromLicensingApi)
        {
            // If flight mode is on - ensure disabled state.
            if ( _proxy != null && _proxy.FlightModeEnabled ) 
            {
                if ( enabled ) 
                {
                    // Disable subsystem
                    enabled = false;
                }
            }

            if (_proxy == null)
            {
                Log.Error("SetWLanRfEnabled: No PowerboardProxy (null)");
                return;
            }
            // The licence check only gates enabling, so WLAN can always be turned off.
            if (enabled && !CxLicensingApi.LicenseDeviceEnabled(LicHardwareFlags.Wlan))
            {
                Log.Info("SetWLanRfEnabled: Not Enabled in license");
                FireInfoMessageEvent(
                    "Cx_Server_CxPowerBoardApi_WLAN_Not_Available",
                    "WLAN not available.",
                    InfoSeverity.Warn);
                return;
            }

            try
            {
                // The licensing flag is passed to the proxy with the possibly forced state.
                _proxy.SetWLanRfEnabled(enabled, sentFromLicensingApi);
            }
            catch (Exception e)
            {
                Log.Error("SetWLanRfEnabled: Exception in PowerboardProxy", e);
                FireInfoMessageEvent(
                    "Cx_Server_CxPowerBoardApi_Powerboard_Exception",
                    "Error:Exception in Powerboard proxy.",
                    InfoSeverity.Error,
                    "SetWLanRfEnabled",
                    e.Message);
            }
        }


        /// <summary>
        /// Set IR (Tira) state
        /// </summary>
        /// <param name="enabled">Enabled state of IR (Tira)</param>
        public void SetTiraEnabled(bool enabled)
        {
            // Client entry point with the licensing flag false.
            SetTiraEnabled(enabled, false);
        }

        /// <summary>
        /// Unlike the other radio setters, IR has no flight-mode forcing, so it can be enabled
        /// while flight mode is on if licensed.
        /// </summary>
        public void SetTiraEnabled(bool enabled, bool sentFromLicensingApi)
        {
            if (_proxy == null)
            {
                Log.Error("SetTiraEnabled: No PowerboardProxy (null)");
                return;
            }
            // Only enabling needs the Tira licence bit; an unlicensed enable request gets a
            // warning event and stops.
            if (enabled && !CxLicensingApi.LicenseDeviceEnabled(LicHardwareFlags.Tira))
            {
                Log.Info("SetTiraEnabled: Not Enabled in license");
                FireInfoMessageEvent(
                    "Cx_Server_CxPowerBoardApi_IR_Not_Available",
                    "IR not available.",
                    InfoSeverity.Warn);
                return;
            }

            try
            {
                _proxy.SetTiraEnabled(enabled, sentFromLicensingApi);
            }
            catch (Exception e)
            {
                Log.Error("SetTiraEnabled: Exception in PowerboardProxy", e);
                FireInfoMessageEvent(
                    "Cx_Server_CxPowerBoardApi_Powerboard_Exception",
                    "Error:Exception in Powerboard proxy.",
                    InfoSeverity.Error,
                    "SetTiraEnabled",
                    e.Message);
            }
        }


        /// <summary>
        /// Declare joystick enabled
        /// </summary>
        /// <param name="enabled">true if joystick enabled</param>
        public void SetJoystickEnabled(bool enabled)
        {
            if (_proxy == null)
            {
                Log.Error("SetJoystickEnabled: No PowerboardProxy (null)");
                return;
            }
            try
            {
                // Forwarded unchanged; per the summary this declares the joystick's presence
                // rather than driving it.
                _proxy.SetJoystickEnabled(enabled);
            }
            catch (Exception e)
            {
                Log.Error("SetJoystickEnabled: Exception in PowerboardProxy", e);
                FireInfoMessageEvent(
                    "Cx_Server_CxPowerBoardApi_Powerboard_Exception",
                    "Error:Exception in Powerboard proxy.",
                    InfoSeverity.Error,
                    "SetJoystickEnabled",
                    e.Message);
            }
        }

        /// <summary>
        /// Set power switch routing.
        /// </summary>
        /// <param name="routing">Power switch routing</param>
        public void SetPowerSwitchRoute(PowerSwitchRouting routing)
        {
            if (_proxy == null)
            {
                Log.Error("SetPowerSwitchRoute: No PowerboardProxy (null)");
                return;
            }
            try
            {
                // Routing is forwarded as given, with no check here.
                _proxy.SetPowerSwitchRoute(routing);
            }
            catch (Exception e)
            {
                Log.Error("SetPowerSwitchRoute: Exception in PowerboardProxy", e);
                FireInfoMessageEvent(
                    "Cx_Server_CxPowerBoardApi_Powerboard_Exception",
                    "Error:Exception in Powerboard proxy.",
                    InfoSeverity.Error,
                    "SetPowerSwitchRoute",
                    e.Message);
            }
        }


        /// <summary>
        /// Set fan mode.
        /// </summary>
        /// <param name="mode">Fan mode</param>
        public void SetFanMode(FanMode mode)
        {
            if (_proxy == null)
            {
                Log.Error("SetFanMode: No PowerboardProxy (null)");
                return;
            }
            try
            {
                // Forwarded unchanged; the on/off temperatures are set separately through
                // SetFanControlTemperature.
                _proxy.SetFanMode(mode);
            }
            catch (Exception e)
            {
                Log.Error("SetFanMode: Exception in PowerboardProxy", e);
                FireInfoMessageEvent(
                    "Cx_Server_CxPowerBoardApi_Powerboard_Exception",
                    "Error:Exception in Powerboard proxy.",
                    InfoSeverity.Error,
                    "SetFanMode",
                    e.Message);
            }
        }


        /// <summary>
        /// Set button backlight on or off
        /// </summary>
        /// <param name="enabled">true for on</param>
        public void SetButtonBacklight(bool enabled)
        {
            if (_proxy == null)
            {
                Log.Error("SetButtonBacklight: No PowerboardProxy (null)");
                return;
            }
            try
            {
                // Forwarded as a simple on/off; no licence or state check applies.
                _proxy.SetButtonBacklight(enabled);
            }
            catch (Exception e)
            {
                Log.Error("SetButtonBacklight: Exception in PowerboardProxy", e);
                FireInfoMessageEvent(
                    "Cx_Server_CxPowerBoardApi_Powerboard_Exception",
                    "Error:Exception in Powerboard proxy.",
                    InfoSeverity.Error,
                    "SetButtonBacklight",
                    e.Message);
            }
        }


        /// <summary>
        /// Same null-guard and exception-to-event pattern as the other pass-through setters.
        /// </summary>
        public void SetTouchScreenEnabled(bool enabled)
        {
            if (_proxy == null)
            {
                Log.Error("SetTouchScreenEnabled: No PowerboardProxy (null)");
                return;
            }
            try
            {
                _proxy.SetTouchScreenEnabled(enabled);
            }
            catch (Exception e)
            {
                Log.Error("SetTouchScreenEnabled: Exception in PowerboardProxy", e);
                FireInfoMessageEvent(
                    "Cx_Server_CxPowerBoardApi_Powerboard_Exception",
                    "Error:Exception in Powerboard proxy.",
                    InfoSeverity.Error,
                    "SetTouchScreenEnabled",
                    e.Message);
            }
        }

        /// <summary>
        /// Store all settings in power board EEPROM
        /// </summary>
        public void StoreSettings()
        {
            if (_proxy == null)
            {
                Log.Error("StoreSettings: No PowerboardProxy (null)");
                return;
            }
            try
            {
                // Per the summary, this persists the current settings to the EEPROM; it is
                // separate from the settings file written by StoreSettingsInFile.
                _proxy.StoreSettings();
            }
            catch (Exception e)
            {
                Log.Error("StoreSettings: Exception in PowerboardProxy", e);
                FireInfoMessageEvent(
                    "Cx_Server_CxPowerBoardApi_Powerboard_Exception",
                    "Error:Exception in Powerboard proxy.",
                    InfoSeverity.Error,
                    "StoreSettings",
                    e.Message);
            }
        }


        /// <summary>
        /// Recall all settings from power board EEPROM
        /// </summary>
        public void RecallSettings()
        {
            if (_proxy == null)
            {
                Log.Error("RecallSettings: No PowerboardProxy (null)");
                return;
            }
            try
            {
                // Per the summary, this reloads all settings from the EEPROM. It does not
                // re-announce flight mode or GSM from the file the way RefreshAllSettings does.
                _proxy.RecallSettings();
            }
            catch (Exception e)
            {
                Log.Error("RecallSettings: Exception in PowerboardProxy", e);
                FireInfoMessageEvent(
                    "Cx_Server_CxPowerBoardApi_Powerboard_Exception",
                    "Error:Exception in Powerboard proxy.",
                    InfoSeverity.Error,
                    "RecallSettings",
                    e.Message);
            }
        }


        /// <summary>
        /// Read EEProm address
        /// </summary>
        /// <param name="address">Power board EEProm</param>
        public void ReadEEProm(int address)
        {
            if (_proxy == null)
            {
                Log.Error("ReadEEProm: No PowerboardProxy (null)");
                return;
            }
            try
            {
                // Returns nothing to the client; whatever the proxy reads has to reach the client
                // by some other route, such as a proxy event.
                _proxy.ReadEEProm(address);
            }
            catch (Exception e)
            {
                Log.Error("ReadEEProm: Exception in PowerboardProxy", e);
                FireInfoMessageEvent(
                    "Cx_Server_CxPowerBoardApi_Powerboard_Exception",
                    "Error:Exception in Powerboard proxy.",
                    InfoSeverity.Error,
                    "ReadEEProm",
                    e.Message);
            }
        }

        /// <summary>
        /// Write EEProm address
        /// </summary>
        /// <param name="address">Power board EEProm</param>
        /// <param name="data">Power board EEProm</param>
        public void WriteEEProm(int address, int data)
        {
            if (_proxy == null)
            {
                Log.Error("WriteEEProm: No PowerboardProxy (null)");
                return;
            }
            try
            {
                // Address and data are passed as raw integers, with no range check at this layer.
                _proxy.WriteEEProm(address, data);
            }
            catch (Exception e)
            {
                Log.Error("WriteEEProm: Exception in PowerboardProxy", e);
                FireInfoMessageEvent(
                    "Cx_Server_CxPowerBoardApi_Powerboard_Exception",
                    "Error:Exception in Powerboard proxy.",
                    InfoSeverity.Error,
                    "WriteEEProm",
                    e.Message);
            }
        }

        /// <summary>
        /// Ignite GSM
        /// </summary>
        public void GsmIgnite()
        {
            // Public, and also called by SetGsmEnabled. Ignition needs the proxy, the GSM licence
            // bit and the stored GsmEnabled flag, checked in that order.
            if (_proxy == null)
            {
                Log.Error("GsmIgnite: No PowerboardProxy (null)");
                return;
            }
            if (!CxLicensingApi.LicenseDeviceEnabled(LicHardwareFlags.Gsm))
            {
                Log.Info("GsmIgnite: Not Enabled in license");
                // An unlicensed ignite is reported to clients as a warning; the message key
                // differs from the other GSM keys.
                FireInfoMessageEvent(
                                "Cx_Server_CxPowerBoardApi_GSM_Not_Available_1",
                    "GSM not available.",
                                InfoSeverity.Warn);
                return;
                
            }

            try
            {
                // Ignites only if the stored desired state is on. A direct client call made while
                // GsmEnabled is false does nothing except write a log warning, with no event.
                if (_proxy.GsmEnabled)
                {
                    _proxy.GsmIgnite();
                }
                else
                {
                    Log.Warn("Attempt to ignite GSM while GSM enabled flag was false");
                }
            }
            catch (Exception e)
            {
                Log.Error("GsmIgnite: Exception in PowerboardProxy", e);
                FireInfoMessageEvent(
                    "Cx_Server_CxPowerBoardApi_Powerboard_Exception",
                    "Error:Exception in Powerboard proxy.",
                    InfoSeverity.Error,
                    "GsmIgnite",
                    e.Message);
            }
        }

        /// <summary>
        /// Kill GSM
        /// </summary>
        public void GsmKill()
        {
            // No licence check, so shutting GSM down is attempted whenever a proxy exists.
            if (_proxy == null)
            {
                Log.Error("GsmKill: No PowerboardProxy (null)");
                return;
            }
            try
            {
                // Called by SetGsmEnabled whenever the resulting state is off, including the case
                // where flight mode forced it off.
                _proxy.GsmKill();
            }
            catch (Exception e)
            {
                Log.Error("GsmKill: Exception in PowerboardProxy", e);
                FireInfoMessageEvent(
                    "Cx_Server_CxPowerBoardApi_Powerboard_Exception",
                    "Error:Exception in Powerboard proxy.",
                    InfoSeverity.Error,
                    "GsmKill",
                    e.Message);
            }
        }

        /// <summary>
        /// Read and clear power meter
        /// </summary>
        public void ReadAndClearPowerMeter()
        {
            if (_proxy == null)
            {
                Log.Error("ReadAndClearPowerMeter: No PowerboardProxy (null)");
                return;
            }
            try
            {
                // Per the summary, the proxy both reads and resets the meter, so calling this
                // twice in a row loses the first reading for any other consumer.
                _proxy.ReadAndClearPowerMeter();
            }
            catch (Exception e)
            {
                Log.Error("ReadAndClearPowerMeter: Exception in PowerboardProxy", e);
                FireInfoMessageEvent(
                    "Cx_Server_CxPowerBoardApi_Powerboard_Exception",
                    "Error:Exception in Powerboard proxy.",
                    InfoSeverity.Error,
                    "ReadAndClearPowerMeter",
                    e.Message);
            }        }


        /// <summary>
        /// How to use external power
        /// </summary>
        /// <param name="mode">Combination of external power flags</param>
        public void SetExternalPowerEnabled(short mode)
        {
            if (_proxy == null)
            {
                Log.Error("SetExternalPowerEnabled: No PowerboardProxy (null)");
                return;
            }
            try
            {
                // The short is forwarded unchanged; per the doc it is a bit combination of
                // external-power flags, which are not checked here.
                _proxy.SetExternalPowerEnabled(mode);
            }
            catch (Exception e)
            {
                Log.Error("SetExternalPowerEnabled: Exception in PowerboardProxy", e);
                FireInfoMessageEvent(
                    "Cx_Server_CxPowerBoardApi_Powerboard_Exception",
                    "Error:Exception in Powerboard proxy.",
                    InfoSeverity.Error,
                    "SetExternalPowerEnabled",
                    e.Message);
            }
        }

        /// <summary>
        /// Simulate a reset button push
        /// </summary>
        public void PushResetButton()
        {
            if (_proxy == null)
            {
                Log.Error("PushResetButton: No PowerboardProxy (null)");
                return;
            }
            try
            {
                // Forwarded to the proxy, which simulates the button press; this layer adds no
                // confirmation step.
                _proxy.PushResetButton();
            }
            catch (Exception e)
            {
                Log.Error("PushResetButton: Exception in PowerboardProxy", e);
                FireInfoMessageEvent(
                    "Cx_Server_CxPowerBoardApi_Powerboard_Exception",
                    "Error:Exception in Powerboard proxy.",
                    InfoSeverity.Error,
                    "PushResetButton",
                    e.Message);
            }
        }

        /// <summary>
        /// Needs no proxy and has no null guard or exception handling; the licensed-hardware bits
        /// alone decide the answer.
        /// </summary>
        public HwModules GetAvailableModules()
        {
            // Get bit wise status
            var lic = CxLicensingApi.LicensedHardware();
            
            // Clears the floating-licence bit and casts the remaining bits numerically to
            // HwModules. Example: licensed bits for GSM and floating licence give only the GSM
            // bit, read as whatever HwModules member has that value.
            return (HwModules)(lic & ~LicHardwareFlags.FloatingLicence);
        }

        /// <summary>
        /// The four thresholds are passed on in the same order; this method checks neither their
        /// ranges nor that each on temperature is above its off temperature.
        /// </summary>
        public void SetFanControlTemperature(
                int fanOnTemperaturePortable, 
                int fanOffTemperaturePortable, 
                int fanOnTemperatureMounted, 
                int fanOffTemperatureMounted)
        {
            if (_proxy == null)
            {
                Log.Error("SetFanControlTemperature: No PowerboardProxy (null)");
                return;
            }
            try
            {
                _proxy.SetFanControlTemperature(
                    fanOnTemperaturePortable,
                    fanOffTemperaturePortable,
                    fanOnTemperatureMounted,
                    fanOffTemperatureMounted);
            }
            catch (Exception e)
            {
                Log.Error("SetFanControlTemperature: Exception in PowerboardProxy", e);
                FireInfoMessageEvent(
                    "Cx_Server_CxPowerBoardApi_Powerboard_Exception",
                    "Error:Exception in Powerboard proxy.",
                    InfoSeverity.Error,
                    "SetFanControlTemperature",
                    e.Message);
            }
        }

        /// <summary>
        /// Enables or disables audio loopback.
        /// </summary>
        public bool AudioLoopbackActive
        {
            // Reads straight from ServiceLogic.AudioLoopback, not from the power-board proxy, so
            // no proxy null check applies.
            get
            {
                return ServiceLogic.AudioLoopback.IsActive;
            }
            // The loopback is started or stopped through ServiceLogic, not the proxy. An exception
            // is logged and not rethrown, and no info-message event is sent.
            set
            {
                // Starts true and is cleared only by the catch, so the event below reports whether
                // Start or Stop threw.
                var success = true;
                try
                {
                    if (value)
                    {
                        ServiceLogic.AudioLoopback.Start();
                    }
                    else
                    {
                        ServiceLogic.AudioLoopback.Stop();
                    }
                }
                catch (Exception e)
                {
                    success = false;
                    Log.Error("AudioLoopbackActive: Exception in PowerboardProxy", e);
                }
                finally
                {
                    // In finally, so subscribers get an AudioLoopback event on every attempt. It
                    // carries the requested value even when success is false.
                    TransmittEvents(this, new EnabledEventArgs(PowerBoardEvent.AudioLoopback, success, value));
                }
            }
        }

        /// <summary>
        /// The value is sent to the proxy in every case; permanent also writes it to SafetySettings
        /// first.
        /// </summary>
        public void SetMountedModeAllow(int value, bool permanent)
        {
            if (_proxy == null)
            {
                Log.Error("SetMountedModeAllow: No PowerboardProxy (null)");
                return;
            }
            try
            {
                if (permanent)
                {
                    // Runs before the proxy call, so if saving to SafetySettings throws, the proxy
                    // is not updated and the error is reported as a proxy exception.
                    ServiceLogic.SafetySettings.SetMountedModeAllow(value);
                }
                _proxy.SetMountedModeAllow(value);
            }
            catch (Exception e)
            {
                Log.Error("SetMountedModeAllow: Exception in PowerboardProxy", e);
                FireInfoMessageEvent(
                    "Cx_Server_CxPowerBoardApi_Powerboard_Exception",
                    "Error:Exception in Powerboard proxy.",
                    InfoSeverity.Error,
                    "SetMountedModeAllow",
                    e.Message);
            }
        }

        /// <summary>
        /// Same two-step pattern as SetMountedModeAllow: an optional permanent save to
        /// SafetySettings, then the proxy call.
        /// </summary>
        public void SetSpeakerOperationAllow(int value, bool permanent)
        {
            if (_proxy == null)
            {
                Log.Error("SetSpeakerOperationAllow: No PowerboardProxy (null)");
                return;
            }
            try
            {
                if (permanent)
                {
                    // If this throws, the proxy call below is skipped as well.
                    ServiceLogic.SafetySettings.SetSpeakerOperationAllow(value);
                }
                _proxy.SetSpeakerOperationAllow(value);
            }
            catch (Exception e)
            {
                Log.Error("SetSpeakerOperationAllow: Exception in PowerboardProxy", e);
                FireInfoMessageEvent(
                    "Cx_Server_CxPowerBoardApi_Powerboard_Exception",
                    "Error:Exception in Powerboard proxy.",
                    InfoSeverity.Error,
                    "SetSpeakerOperationAllow",
                    e.Message);
            }
        }

        public void SetThermalManagementMode(ThermalManagementMode mode)
        {
            if (_proxy == null)
            {
                Log.Error("SetThermalManagementMode: No PowerboardProxy (null)");
                return;
            }
            try
            {
                // Mode is forwarded unchanged; how it relates to the fan settings above is left to
                // the proxy.
                _proxy.SetThermalManagementMode(mode);
            }
            catch (Exception e)
            {
                Log.Error("SetThermalManagementMode: Exception in PowerboardProxy", e);
                FireInfoMessageEvent(
                    "Cx_Server_CxPowerBoardApi_Powerboard_Exception",
                    "Error:Exception in Powerboard proxy.",
                    InfoSeverity.Error,
                    "SetThermalManagementMode",
                    e.Message);
            }
        }

        public void SetAudioInverted(bool inverted)
        {
            if (_proxy == null)
            {
                Log.Error("SetAudioInverted: No PowerboardProxy (null)");
                return;
            }
            try
            {
                // Forwarded unchanged; independent of the audio channel and headphone settings.
                _proxy.SetAudioInverted(inverted);
            }
            catch (Exception e)
            {
                Log.Error("SetAudioInverted: Exception in PowerboardProxy", e);
                FireInfoMessageEvent(
                    "Cx_Server_CxPowerBoardApi_Powerboard_Exception",
                    "Error:Exception in Powerboard proxy.",
                    InfoSeverity.Error,
                    "SetAudioInverted",
                    e.Message);
            }
        }


        /// <summary>
        /// Starts firmware upgrade.
        /// </summary>
        public void BeginFirmwareUpgrade()
        {
            if (_proxy == null)
            {
                Log.Error("BeginFirmwareUpgrade: No PowerboardProxy (null)");
                return;
            }
            try
            {
                // Per the summaries, this opens an upgrade that FirmwareUpgrade lines then feed
                // and EndFirmwareUpgrade closes. This class keeps no upgrade state, so it does not
                // enforce that order.
                _proxy.BeginFirmwareUpgrade();
            }
            catch (Exception e)
            {
                // A failure only produces an event; the client's call still returns normally, so a
                // client that does not watch events may go on sending lines.
                Log.Error("BeginFirmwareUpgrade: Exception in PowerboardProxy", e);
                FireInfoMessageEvent(
                    "Cx_Server_CxPowerBoardApi_Powerboard_Exception",
                    "Error:Exception in Powerboard proxy.",
                    InfoSeverity.Error,
                    "BeginFirmwareUpgrade",
                    e.Message);
            }
        }

        /// <summary>
        /// Ends a firmware upgrade.
        /// </summary>
        public void EndFirmwareUpgrade()
        {
            if (_proxy == null)
            {
                Log.Error("EndFirmwareUpgrade: No PowerboardProxy (null)");
                return;
            }
            try
            {
                // Forwarded with no check that BeginFirmwareUpgrade was called or that any lines
                // were sent.
                _proxy.EndFirmwareUpgrade();
            }
            catch (Exception e)
            {
                Log.Error("EndFirmwareUpgrade: Exception in PowerboardProxy", e);
                FireInfoMessageEvent(
                    "Cx_Server_CxPowerBoardApi_Powerboard_Exception",
                    "Error:Exception in Powerboard proxy.",
                    InfoSeverity.Error,
                    "EndFirmwareUpgrade",
                    e.Message);
            }
        }

        /// <summary>
        /// Upgrades a single line of firmware.
        /// </summary>
        /// <param name="linenumber">Line number.</param>
        /// <param name="content">Line content</param>
        public void FirmwareUpgrade(int linenumber, string content)
        {
            if (_proxy == null)
            {
                Log.Error("FirmwareUpgrade: No PowerboardProxy (null)");
                return;
            }
            try
            {
                // Each line is forwarded with its number exactly as received. Line order, gaps and
                // content checks are left to the proxy.
                _proxy.FirmwareUpgrade(linenumber, content);
            }
            catch (Exception e)
            {
                // A failed line does not abort the sequence here. The client must watch for the
                // info event, tagged with FirmwareUpgrade, to learn that a line failed.
                Log.Error("FirmwareUpgrade: Exception in PowerboardProxy", e);
                FireInfoMessageEvent(
                    "Cx_Server_CxPowerBoardApi_Powerboard_Exception",
                    "Error:Exception in Powerboard proxy.",
                    InfoSeverity.Error,
                    "FirmwareUpgrade",
                    e.Message);
            }
        }
        #endregion
    }
}
