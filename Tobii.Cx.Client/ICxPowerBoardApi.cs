/*
 * Declares the power-board operations a client calls over WCF and the callback through which the
 * service pushes board events back. Apart from GetAvailableModules, every operation returns void.
 * Any answer from the board can therefore reach the client only as a TransmittEvent call on the
 * callback. The client has to take part in the duplex contract to receive those calls.
 */
using System.Collections.Generic;
using System.ServiceModel;
using Tobii.Cx.Common;
using Tobii.Cx.Common.Events;

namespace Tobii.Cx.Client
{
    /// <summary>
    /// The client's copy of the service's power-board contract: same namespace and name, so the
    /// messages match, with only the operations the client calls. Parameter names are part of the
    /// messages and must stay those of the service.
    /// </summary>
    [ServiceContract(Namespace = "Tobii.Cx.Service", Name = "ICxPowerBoardApi", CallbackContract = typeof(ICxPowerBoardCallBack))]
    public interface ICxPowerBoardApi
    {
        /// <summary>
        /// Subscribe and UnSubscribe carry no data, so the service can know the caller only by its
        /// channel; they must be called on the same duplex channel that is meant to receive the
        /// events.
        /// </summary>
        [OperationContract]
        void Subscribe();
        [OperationContract]
        void UnSubscribe();
        [OperationContract]
        void RefreshSetting(PowerBoardSetting setting);
        [OperationContract]
        void RefreshAllSettings(bool fromEEProm);
        [OperationContract]
        void RefreshSettings(bool fromEEProm, IList<PowerBoardSetting> settings);
        /// <summary>
        /// The enum parameters here go out as enum values, which the data contract serializer
        /// writes by member name, so a number with no name in its enum fails to serialize.
        /// </summary>
        [OperationContract]
        void SetLcdBacklight(LcdBacklightLevel level);
        [OperationContract]
        void SetAudioChannel(AudioChannel channel);
        [OperationContract]
        void SetHeadPhoneOutputEnabled(bool enabled);
        [OperationContract]
        void SetFlightModeEnabled(bool enabled);
        [OperationContract]
        void SetGsmEnabled(bool enabled);
        [OperationContract]
        void SetBlueToothEnabled(bool enabled);
        [OperationContract]
        void SetGpsEnabled(bool enabled);
        [OperationContract]
        void SetTiraEnabled(bool enabled);
        [OperationContract]
        void SetWLanRfEnabled(bool enabled);
        [OperationContract]
        void SetPowerSwitchRoute(PowerSwitchRouting routing);
        [OperationContract]
        void StoreSettings();
        [OperationContract]
        void SetExternalPowerEnabled(short mode);
        /// <summary>
        /// This is the one operation that returns board data directly rather than through an event.
        /// </summary>
        [OperationContract]
        HwModules GetAvailableModules();
        [OperationContract]
        void SetMountedModeAllow(int value, bool permanent);
        [OperationContract]
        void SetSpeakerOperationAllow(int value, bool permanent);
        [OperationContract]
        void SetThermalManagementMode(ThermalManagementMode mode);
    }

    /// <summary>
    /// The event parameter is declared as the base PowerBoardEventArgs. The data contract
    /// serializer accepts a derived class only when it is listed as a known type on the operation,
    /// so an answer of an unlisted type fails to deserialize on the client.
    /// </summary>
    public interface ICxPowerBoardCallBack
    {
        /// <summary>
        /// Every board event the service sends; the known types are the service's list.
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
