/*
 * Defines the event classes that a power-board answer is turned into. Each class calls the base
 * constructor, then reads its own values from the base's Values by position through IntValue. Only
 * members marked DataMember cross the wire. A property that is computed from a private data member
 * is therefore rebuilt on the client from that field.
 */
using System.Runtime.Serialization;

namespace Tobii.Cx.Common.Events
{
    // The answers of the board, one class a kind of answer. PowerBoard builds each through the
    // constructor (PowerBoardEvent, bool, string). A class holds the values that its readers use;
    // enumerations travel as their numbers, so a value the board sends outside a known name still
    // reaches the clients.

    /// <summary>An answer with no values, such as to store or recall.</summary>
    [DataContract]
    public class EmptyEventArgs : PowerBoardEventArgs
    {
        public EmptyEventArgs(PowerBoardEvent id, bool success, string response) : base(id, success, response) { }
    }

    /// <summary>On or off: a value other than 0 is on.</summary>
    [DataContract]
    public class EnabledEventArgs : PowerBoardEventArgs
    {
        public EnabledEventArgs(PowerBoardEvent id, bool success, string response)
            : base(id, success, response)
        {
            // Only the first value is read, and any nonzero number, such as 2, gives true.
            Enabled = IntValue(0) != 0;
        }

        /// <summary>
        /// For answers built without a response text, the base gets only the id and the success
        /// flag.
        /// </summary>
        public EnabledEventArgs(PowerBoardEvent id, bool success, bool enabled)
            : base(id, success)
        {
            Enabled = enabled;
        }

        /// <summary>
        /// The setter is protected so that WLanRfEnabledEventArgs can replace the value its base
        /// constructor already set.
        /// </summary>
        [DataMember]
        public bool Enabled { get; protected set; }
    }

    /// <summary>The wireless LAN radio: the board holds a disable flag, so 0 is on.</summary>
    [DataContract]
    public class WLanRfEnabledEventArgs : EnabledEventArgs
    {
        public WLanRfEnabledEventArgs(PowerBoardEvent id, bool success, string response)
            : base(id, success, response)
        {
            // This runs after EnabledEventArgs has set Enabled from the same value and overrides
            // it with the inverse: a value of 0 gives true and 1 gives false. An answer with no
            // values gives false, so a missing value never reads as on.
            Enabled = Values.Length > 0 && IntValue(0) == 0;
        }
    }

    /// <summary>One number, such as the mounted-mode or speaker consent value.</summary>
    [DataContract]
    public class IntEventArgs : PowerBoardEventArgs
    {
        public IntEventArgs(PowerBoardEvent id, bool success, string response)
            : base(id, success, response)
        {
            Value = IntValue(0);
        }

        [DataMember]
        public int Value { get; private set; }
    }

    /// <summary>The external power mode: 0 off, 1 on, 2 automatic.</summary>
    [DataContract]
    public class ExternalPowerEventArgs : PowerBoardEventArgs
    {
        /// <summary>
        /// Reads its value just as IntEventArgs does, but it is a type of its own, listed
        /// separately among the callback's known types.
        /// </summary>
        public ExternalPowerEventArgs(PowerBoardEvent id, bool success, string response)
            : base(id, success, response)
        {
            Value = IntValue(0);
        }

        [DataMember]
        public int Value { get; private set; }
    }

    /// <summary>Text such as the serial number or firmware version.</summary>
    [DataContract]
    public class TextEventArgs : PowerBoardEventArgs
    {
        public TextEventArgs(PowerBoardEvent id, bool success, string response)
            : base(id, success, response)
        {
            // All values are rejoined with commas: values "1", "2" and "7" give "1,2,7", and no
            // values give an empty string.
            Text = string.Join(",", Values);
        }

        [DataMember]
        public string Text { get; private set; }
    }

    /// <summary>The temperatures of the board and of the chassis, in that order.</summary>
    [DataContract]
    public class TemperatureEventArgs : PowerBoardEventArgs
    {
        public TemperatureEventArgs(PowerBoardEvent id, bool success, string response)
            : base(id, success, response)
        {
            BoardTemperature = IntValue(0);
            ChassiTemperature = IntValue(1);
        }

        [DataMember]
        public int BoardTemperature { get; private set; }

        [DataMember]
        public int ChassiTemperature { get; private set; }
    }

    /// <summary>The shutdown temperatures in portable and in mounted mode, in that order.</summary>
    [DataContract]
    public class ShutdownTemperatureLimitsEventArgs : PowerBoardEventArgs
    {
        public ShutdownTemperatureLimitsEventArgs(PowerBoardEvent id, bool success, string response)
            : base(id, success, response)
        {
            PortableValue = IntValue(0);
            MountedValue = IntValue(1);
        }

        [DataMember]
        public int PortableValue { get; private set; }

        [DataMember]
        public int MountedValue { get; private set; }
    }

    [DataContract]
    public class AudioChannelEventArgs : PowerBoardEventArgs
    {
        /// <summary>
        /// The plain number is the data member, and Channel only casts it on read.
        /// </summary>
        [DataMember]
        private int _channel;

        public AudioChannelEventArgs(PowerBoardEvent id, bool success, string response)
            : base(id, success, response)
        {
            _channel = IntValue(0);
        }

        public AudioChannel Channel
        {
            // The cast checks nothing, so Channel may hold a value that has no name in
            // AudioChannel; Enum.IsDefined tells the two apart. The same holds for Level, Mode and
            // Routing below.
            get { return (AudioChannel)_channel; }
        }
    }

    [DataContract]
    public class LcdBacklightLevelEventArgs : PowerBoardEventArgs
    {
        [DataMember]
        private int _level;

        public LcdBacklightLevelEventArgs(PowerBoardEvent id, bool success, string response)
            : base(id, success, response)
        {
            _level = IntValue(0);
        }

        public LcdBacklightLevel Level
        {
            get { return (LcdBacklightLevel)_level; }
        }
    }

    [DataContract]
    public class ThermalManagementModeEventArgs : PowerBoardEventArgs
    {
        [DataMember]
        private int _mode;

        public ThermalManagementModeEventArgs(PowerBoardEvent id, bool success, string response)
            : base(id, success, response)
        {
            _mode = IntValue(0);
        }

        public ThermalManagementMode Mode
        {
            get { return (ThermalManagementMode)_mode; }
        }
    }

    [DataContract]
    public class PowerSwitchRoutingEventArgs : PowerBoardEventArgs
    {
        [DataMember]
        private int _routing;

        public PowerSwitchRoutingEventArgs(PowerBoardEvent id, bool success, string response)
            : base(id, success, response)
        {
            _routing = IntValue(0);
        }

        public PowerSwitchRouting Routing
        {
            get { return (PowerSwitchRouting)_routing; }
        }
    }

    // Answers that no part reads beyond their ID and success.

    [DataContract]
    public class LevelEventArgs : PowerBoardEventArgs
    {
        /// <summary>
        /// These classes keep nothing of their own, so whatever their response held is reachable
        /// only through the base's members.
        /// </summary>
        public LevelEventArgs(PowerBoardEvent id, bool success, string response) : base(id, success, response) { }
    }

    [DataContract]
    public class UnitTypeEventArgs : PowerBoardEventArgs
    {
        public UnitTypeEventArgs(PowerBoardEvent id, bool success, string response) : base(id, success, response) { }
    }

    [DataContract]
    public class FanModeEventArgs : PowerBoardEventArgs
    {
        public FanModeEventArgs(PowerBoardEvent id, bool success, string response) : base(id, success, response) { }
    }

    [DataContract]
    public class FanSpeedEventArgs : PowerBoardEventArgs
    {
        public FanSpeedEventArgs(PowerBoardEvent id, bool success, string response) : base(id, success, response) { }
    }

    [DataContract]
    public class FanSlopeEventArgs : PowerBoardEventArgs
    {
        public FanSlopeEventArgs(PowerBoardEvent id, bool success, string response) : base(id, success, response) { }
    }

    [DataContract]
    public class FanControlTemperatureEventArgs : PowerBoardEventArgs
    {
        public FanControlTemperatureEventArgs(PowerBoardEvent id, bool success, string response) : base(id, success, response) { }
    }

    [DataContract]
    public class LcdModeEventArgs : PowerBoardEventArgs
    {
        public LcdModeEventArgs(PowerBoardEvent id, bool success, string response) : base(id, success, response) { }
    }

    [DataContract]
    public class LcdSuspendAllowedEventArgs : PowerBoardEventArgs
    {
        public LcdSuspendAllowedEventArgs(PowerBoardEvent id, bool success, string response) : base(id, success, response) { }
    }

    [DataContract]
    public class LcdBacklightLevelParametersEventArgs : PowerBoardEventArgs
    {
        public LcdBacklightLevelParametersEventArgs(PowerBoardEvent id, bool success, string response) : base(id, success, response) { }
    }

    [DataContract]
    public class RgbLedEventArgs : PowerBoardEventArgs
    {
        public RgbLedEventArgs(PowerBoardEvent id, bool success, string response) : base(id, success, response) { }
    }

    [DataContract]
    public class LightSensorEventArgs : PowerBoardEventArgs
    {
        public LightSensorEventArgs(PowerBoardEvent id, bool success, string response) : base(id, success, response) { }
    }

    [DataContract]
    public class EEPromEventArgs : PowerBoardEventArgs
    {
        public EEPromEventArgs(PowerBoardEvent id, bool success, string response) : base(id, success, response) { }
    }
}
