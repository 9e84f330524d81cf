/*
 * Checks that power-board settings survive a Serialize and Deserialize round trip, and that a
 * general licence refuses every code.
 */
using Tobii.Cx.Common.Licenses;
using Tobii.Cx.Common.Settings;
using Xunit;

namespace Tobii.Cx.Common.Tests
{
    public class SettingsAndLicenseTests
    {
        [Fact]
        public void PowerBoardSettingsAreWrittenAndReadBack()
        {
            var settings = new PowerBoardSettings();
            settings.WirelessState.FlightModeState = true;
            settings.WirelessState.FlightModeReturnState.WLanPriorToFlightMode = true;
            // Serialize writes to the same store that the static Deserialize reads, so flags left
            // unset come back false.
            settings.Serialize();

            var read = PowerBoardSettings.Deserialize();

            Assert.True(read.WirelessState.FlightModeState);
            Assert.False(read.WirelessState.GsmState);
            Assert.True(read.WirelessState.FlightModeReturnState.WLanPriorToFlightMode);
            Assert.False(read.WirelessState.FlightModeReturnState.BluetoothPriorToFlightMode);
        }

        [Fact]
        public void EveryLicenceCodeIsRefused()
        {
            var license = new GeneralLicense("ABCD-EFGH-IJKL-MNOP");

            Assert.False(license.Validate("TC12R-123456789012"));
            // Without a serial number the code is refused as well, no hardware is licensed, and an
            // error message is still given.
            Assert.False(license.Validate());
            Assert.Equal(LicHardwareFlags.None, license.LicensedHardware);
            Assert.NotEmpty(license.GetErrorMessage());
        }
    }
}
