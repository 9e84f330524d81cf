using System;
using System.Runtime.Serialization;
using Tobii.Cx.Common.Events;

namespace Tobii.Cx.Common
{
    /// <summary>
    /// An event from the power board. The board answers a command with the command's three
    /// letters, a comma and its values, then ",+" on success or ",-" when it refused
    /// ("TMP,31,35,+"); subclasses read the values between the command and the final sign.
    /// Sent to the clients over WCF, so each subclass is a data contract, known to the base (the
    /// known types of the callback operation do not reach the serializer on Mono).
    /// </summary>
    [DataContract]
    [KnownType(typeof(EnabledEventArgs))]
    [KnownType(typeof(LevelEventArgs))]
    [KnownType(typeof(InfoMessageEventArgs))]
    [KnownType(typeof(IntEventArgs))]
    [KnownType(typeof(TextEventArgs))]
    [KnownType(typeof(EmptyEventArgs))]
    [KnownType(typeof(UnitTypeEventArgs))]
    [KnownType(typeof(PowerSwitchRoutingEventArgs))]
    [KnownType(typeof(ThermalManagementModeEventArgs))]
    [KnownType(typeof(FanModeEventArgs))]
    [KnownType(typeof(FanSpeedEventArgs))]
    [KnownType(typeof(FanSlopeEventArgs))]
    [KnownType(typeof(FanControlTemperatureEventArgs))]
    [KnownType(typeof(TemperatureEventArgs))]
    [KnownType(typeof(AudioChannelEventArgs))]
    [KnownType(typeof(LcdModeEventArgs))]
    [KnownType(typeof(LcdSuspendAllowedEventArgs))]
    [KnownType(typeof(LcdBacklightLevelEventArgs))]
    [KnownType(typeof(LcdBacklightLevelParametersEventArgs))]
    [KnownType(typeof(RgbLedEventArgs))]
    [KnownType(typeof(WLanRfEnabledEventArgs))]
    [KnownType(typeof(ShutdownTemperatureLimitsEventArgs))]
    [KnownType(typeof(LightSensorEventArgs))]
    [KnownType(typeof(EEPromEventArgs))]
    [KnownType(typeof(ExternalPowerEventArgs))]
    public class PowerBoardEventArgs : EventArgs
    {
        private static readonly string[] NoValues = new string[0];

        protected PowerBoardEventArgs(PowerBoardEvent id, bool success)
        {
            ID = id;
            Success = success;
            Values = NoValues;
        }

        protected PowerBoardEventArgs(PowerBoardEvent id, bool success, string response)
            : this(id, success)
        {
            if (!string.IsNullOrEmpty(response))
            {
                string[] fields = response.Split(',');
                int count = fields.Length - 1;
                if (count > 0 && (fields[count] == "+" || fields[count] == "-"))
                {
                    count--;
                }
                if (count > 0)
                {
                    Values = new string[count];
                    Array.Copy(fields, 1, Values, 0, count);
                }
            }
        }

        [DataMember]
        public PowerBoardEvent ID { get; private set; }

        [DataMember]
        public bool Success { get; private set; }

        /// <summary>The values of the board's answer; empty when it held none.</summary>
        protected string[] Values { get; private set; }

        /// <summary>The value at index as a number, 0 when there is none.</summary>
        protected int IntValue(int index)
        {
            int value;
            return index < Values.Length && int.TryParse(Values[index], out value) ? value : 0;
        }
    }

    /// <summary>A message from the service for its clients, such as a refused or failed request.</summary>
    [DataContract]
    public class InfoMessageEventArgs : PowerBoardEventArgs
    {
        public InfoMessageEventArgs(string messageKey, string text, InfoSeverity severity, string source, string description)
            : base(PowerBoardEvent.Unknown, severity == InfoSeverity.Info)
        {
            MessageKey = messageKey;
            Text = text;
            Severity = severity;
            Source = source;
            Description = description;
        }

        [DataMember]
        public string MessageKey { get; private set; }

        [DataMember]
        public string Text { get; private set; }

        [DataMember]
        public InfoSeverity Severity { get; private set; }

        [DataMember]
        public string Source { get; private set; }

        [DataMember]
        public string Description { get; private set; }
    }
}
