using System;
using System.IO;
using System.Xml.Serialization;

namespace Tobii.Cx.Common.Settings
{
    /// <summary>
    /// The service's own settings file, PowerBoardSettings.xml beside the service (and its
    /// configuration file): the wireless state that the board does not keep (flight mode, GSM, and
    /// the radios to restore when flight mode ends).
    /// </summary>
    [Serializable]
    public class PowerBoardSettings
    {
        private static readonly string FilePath = Path.Combine(
            Path.GetDirectoryName(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile), "PowerBoardSettings.xml");

        public PowerBoardSettings()
        {
            WirelessState = new WirelessState();
        }

        public WirelessState WirelessState { get; set; }

        /// <summary>The settings in the file, or null when there is no file yet.</summary>
        public static PowerBoardSettings Deserialize()
        {
            if (!File.Exists(FilePath))
            {
                return null;
            }
            using (var stream = File.OpenRead(FilePath))
            {
                return (PowerBoardSettings)new XmlSerializer(typeof(PowerBoardSettings)).Deserialize(stream);
            }
        }

        public void Serialize()
        {
            using (var stream = File.Create(FilePath))
            {
                new XmlSerializer(typeof(PowerBoardSettings)).Serialize(stream, this);
            }
        }
    }

    [Serializable]
    public class WirelessState
    {
        public WirelessState()
        {
            FlightModeReturnState = new FlightModeReturnState();
        }

        public bool FlightModeState { get; set; }

        public bool GsmState { get; set; }

        public FlightModeReturnState FlightModeReturnState { get; set; }
    }

    /// <summary>The radios that were on when flight mode began.</summary>
    [Serializable]
    public class FlightModeReturnState
    {
        public bool BluetoothPriorToFlightMode { get; set; }

        public bool GSMPriorToFlightMode { get; set; }

        public bool WLanPriorToFlightMode { get; set; }
    }
}
