/*
 * Declares the WCF duplex contract for controlling the power board: radios and peripherals, LCD,
 * LED, audio and fan settings, EEPROM access, stored settings and firmware upgrade. Nearly every
 * operation returns void, so values read from the board have no return path in these calls. The
 * callback's TransmittEvent, whose known types include EEPromEventArgs and one event type per
 * setting, is the channel this contract offers for such data.
 */
namespace Tobii.Cx.Service
{
    using System.Collections.Generic;
    using System.ServiceModel;
    using Tobii.Cx.Common;
    using Tobii.Cx.Common.Events;

    [ServiceContract(Namespace = "Tobii.Cx.Service", CallbackContract = typeof(ICxPowerBoardCallBack))]
    public interface ICxPowerBoardApi
    {
        [OperationContract]
        void Subscribe();
        [OperationContract]
        void UnSubscribe();

        [OperationContract]
        void RefreshSetting(PowerBoardSetting setting);
        [OperationContract]
        void RefreshAllSettings(bool fromEEProm);
        /// <summary>
        /// Combines the two calls above: the same fromEEProm choice as RefreshAllSettings, applied
        /// to a given list of settings.
        /// </summary>
        [OperationContract]
        void RefreshSettings(bool fromEEProm, IList<PowerBoardSetting> settings);        
        [OperationContract]
        void SetRgbLedValue(RgbLedId led, RgbLedState value);
        [OperationContract]
        void SetLcdBacklight(LcdBacklightLevel level);
        [OperationContract]
        void SetLcdBacklightLevelParameters(LcdBacklightLevelParameters parameters);
        [OperationContract]
        void SetLcdMode(LcdMode mode);
        /// <summary>
        /// This attribute still applies to SetLcdSuspendAllowed; the blank line between them does
        /// not matter.
        /// </summary>
        [OperationContract]

        void SetLcdSuspendAllowed(bool allowed);
        [OperationContract]
        void SetAudioChannel(AudioChannel channel);
        [OperationContract]
        void SetHeadPhoneOutputEnabled(bool enabled);
        [OperationContract]
        void SetFlightModeEnabled(bool enabled);
        [OperationContract]
        void SetGsmEnabled(bool enabled);
        [OperationContract]
        void GsmIgnite();
        [OperationContract]
        void SetBlueToothEnabled(bool enabled);
        [OperationContract]
        void SetGpsEnabled(bool enabled);
        [OperationContract]
        void SetTiraEnabled(bool enabled);
        [OperationContract]
        void SetJoystickEnabled(bool enabled);
        [OperationContract]
        void SetWLanRfEnabled(bool enabled);
        [OperationContract]
        void SetPowerSwitchRoute(PowerSwitchRouting routing);
        [OperationContract]
        void SetFanMode(FanMode mode);
        [OperationContract]
        void SetButtonBacklight(bool enabled);        
        [OperationContract]
        void SetTouchScreenEnabled(bool enabled);
        [OperationContract]
        void StoreSettings();
        [OperationContract]
        void RecallSettings();
        /// <summary>
        /// Has no return value, so within this contract the read result can arrive only through the
        /// callback, which lists EEPromEventArgs among its known types.
        /// </summary>
        [OperationContract]
        void ReadEEProm(int address);
        [OperationContract]
        void WriteEEProm(int address, int data);
        [OperationContract]
        void ReadAndClearPowerMeter();
        [OperationContract]
        void SetExternalPowerEnabled( short mode );
        [OperationContract]
        void PushResetButton();
        /// <summary>
        /// One of only two members that return data directly; the other is the AudioLoopbackActive
        /// getter.
        /// </summary>
        [OperationContract]
        HwModules GetAvailableModules();
        /// <summary>
        /// All four thresholds go in one call, on and off pairs for portable and mounted use, so a
        /// caller must supply every value even to change one.
        /// </summary>
        [OperationContract]
        void SetFanControlTemperature(int fanOnTemperaturePortable, int fanOffTemperaturePortable, int fanOnTemperatureMounted, int fanOffTemperatureMounted );
        /// <summary>
        /// WCF turns each attributed accessor into its own operation, get_AudioLoopbackActive and
        /// set_AudioLoopbackActive, so reading and writing are separate service calls.
        /// </summary>
        bool AudioLoopbackActive { [OperationContract] get; [OperationContract] set; }
        [OperationContract]
        void SetMountedModeAllow(int value, bool permanent);
        [OperationContract]
        void SetSpeakerOperationAllow(int value, bool permanent);
        [OperationContract]
        void SetThermalManagementMode(ThermalManagementMode mode);
        [OperationContract]
        void SetAudioInverted(bool inverted);

        // upgrade
        [OperationContract]
        void BeginFirmwareUpgrade();
        [OperationContract]
        void EndFirmwareUpgrade();
        /// <summary>
        /// Carries one line of firmware text with its line number per call, the same shape as
        /// IPowerBoardCommand.ExecuteFirmwareUpgrade and IPowerBoardPort.WriteFirmwareUpgrade.
        /// </summary>
        [OperationContract]
        void FirmwareUpgrade(int linenumber, string content);

    }

    internal interface ICxPowerBoardCallBack
    {        
        /// <summary>
        /// The parameter is declared as the base PowerBoardEventArgs, so the data contract
        /// serializer can send a derived instance only if its type is listed here; a derived type
        /// left out fails to serialize. One-way, so the service does not wait for the client.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        [ServiceKnownType(typeof(EnabledEventArgs))]
        [ServiceKnownType(typeof(LevelEventArgs))]
        [ServiceKnownType(typeof(InfoMessageEventArgs))]
        [ServiceKnownType(typeof(IntEventArgs))]
        [ServiceKnownType(typeof(TextEventArgs))]
        [ServiceKnownType(typeof(EmptyEventArgs))]
        [ServiceKnownType(typeof(UnitTypeEventArgs))]
        [ServiceKnownType(typeof(PowerSwitchRoutingEventArgs))]
        [ServiceKnownType(typeof(ThermalManagementModeEventArgs))]
        [ServiceKnownType(typeof(FanModeEventArgs))]
        [ServiceKnownType(typeof(FanSpeedEventArgs))]
        [ServiceKnownType(typeof(FanSlopeEventArgs))]
        [ServiceKnownType(typeof(FanControlTemperatureEventArgs))]
        [ServiceKnownType(typeof(TemperatureEventArgs))]
        [ServiceKnownType(typeof(AudioChannelEventArgs))]
        [ServiceKnownType(typeof(LcdModeEventArgs))]
        [ServiceKnownType(typeof(LcdSuspendAllowedEventArgs))]
        [ServiceKnownType(typeof(LcdBacklightLevelEventArgs))]
        [ServiceKnownType(typeof(LcdBacklightLevelParametersEventArgs))]
        [ServiceKnownType(typeof(RgbLedEventArgs))]
        [ServiceKnownType(typeof(WLanRfEnabledEventArgs))]
        [ServiceKnownType(typeof(ShutdownTemperatureLimitsEventArgs))]
        [ServiceKnownType(typeof(LightSensorEventArgs))]
        [ServiceKnownType(typeof(EEPromEventArgs))]
        [ServiceKnownType(typeof(ExternalPowerEventArgs))]
        void TransmittEvent(PowerBoardEventArgs eventToTransmitt);
    }
}
