/*
 * Checks service rules that need no running service. PowerBoardHelper maps settings to commands,
 * and commands to event tags and args types. The other tests cover the serial number format a
 * settings backup accepts and restores, how licence codes are read from a folder, and that the
 * power-board API and temperature monitor do nothing when no board proxy exists.
 */
using System;
using System.IO;
using Tobii.Cx.Common;
using Tobii.Cx.Common.Events;
using Tobii.Cx.Service;
using Tobii.Cx.Service.PowerBoard;
using Tobii.Cx.Service.Temperature;
using Xunit;

namespace TobiiCxService.Tests
{
    /// <summary>The rules the service's jobs rest on.</summary>
    public class RuleTests
    {
        [Fact]
        public void SettingsAndAnswersAreLookedUpByEveryName()
        {
            Assert.Equal("WRD", PowerBoardHelper.GetCommandForSetting(PowerBoardSetting.WLanRfDisabled));
            // The enable and disable settings share the one WRD command.
            Assert.Equal("WRD", PowerBoardHelper.GetCommandForSetting(PowerBoardSetting.WLanRfEnabled));
            Assert.Equal("HPO", PowerBoardHelper.GetCommandForSetting(PowerBoardSetting.HeadPhoneOutputEnabled));
            // LedGreen passes the argument 2, while settings such as Gps pass none.
            Assert.Equal(new[] { 2 }, PowerBoardHelper.GetArgumentsForSetting(PowerBoardSetting.LedGreen));
            Assert.Empty(PowerBoardHelper.GetArgumentsForSetting(PowerBoardSetting.Gps));
            // A setting with no command throws ArgumentException rather than returning null.
            Assert.Throws<ArgumentException>(() => PowerBoardHelper.GetCommandForSetting(PowerBoardSetting.ExtUnitAttached));

            Assert.Equal(PowerBoardEvent.ChassiTemperature, PowerBoardHelper.GetEventTagForCommand("TMP"));
            Assert.Equal(typeof(TemperatureEventArgs), PowerBoardHelper.GetEventTypeForCommand("TMP"));
            Assert.Equal(typeof(WLanRfEnabledEventArgs), PowerBoardHelper.GetEventTypeForCommand("WRD"));
            // An unknown command gives the Unknown tag, but asking for its args type throws.
            Assert.Equal(PowerBoardEvent.Unknown, PowerBoardHelper.GetEventTagForCommand("XYZ"));
            Assert.Throws<ArgumentException>(() => PowerBoardHelper.GetEventTypeForCommand("XYZ"));
        }

        [Theory]
        [InlineData("TC12R-123456789012", true)]
        [InlineData("MTC01-123456789012", true)]
        [InlineData(" TC12R-123456789012 ", true)]
        [InlineData("TC12-123456789012", false)]
        [InlineData("MTC01-12345678901", false)]
        [InlineData("", false)]
        [InlineData(null, false)]
        public void SerialNumbersHaveOneFormat(string serialNumber, bool valid)
        {
            // The cases accept a five-character prefix, a dash and twelve digits, ignoring
            // surrounding spaces; a four-character prefix, eleven digits, an empty string or null
            // fail.
            Assert.Equal(valid, new PowerBoardSettingsBackup("SOFTWARE\\TobiiCxServiceTests\\").VerifySerialNumber(serialNumber));
        }

        [Fact]
        public void OnlyAValidBackedUpSerialNumberIsRestored()
        {
            var backup = new PowerBoardSettingsBackup("SOFTWARE\\TobiiCxServiceTests\\");
            string restored;

            backup.SerialNumber = "MTC01-000000000001";
            Assert.True(backup.RestoreSerialNumber(out restored));
            Assert.Equal("MTC01-000000000001", restored);

            backup.SerialNumber = "broken";
            Assert.False(backup.RestoreSerialNumber(out restored));
            // A failed restore still sets the out value, to an empty string.
            Assert.Equal(string.Empty, restored);
        }

        [Fact]
        public void LicenceCodesAreReadOncePerLineFromTlcFilesOnly()
        {
            string folder = Path.Combine(Path.GetTempPath(), "TobiiCxServiceTests" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            File.WriteAllLines(Path.Combine(folder, "a.tlc"), new[] { "CODE-1", "CODE-2" });
            File.WriteAllLines(Path.Combine(folder, "b.TLC"), new[] { "CODE-2", "CODE-3" });
            File.WriteAllLines(Path.Combine(folder, "c.txt"), new[] { "CODE-4" });

            // Only .tlc files count, whatever the case of the extension; each line is one code,
            // and a code found in several files appears once.
            Assert.Equal(new[] { "CODE-1", "CODE-2", "CODE-3" }, Licenses.ReadLicenseCodes(folder));
            Directory.Delete(folder, true);
        }

        [Fact]
        public void WithoutABoardTheApiAnswersWithoutActing()
        {
            // This holds because no service runs for this class; each call below must return
            // without throwing.
            Assert.Null(ServiceLogic.PowerBoardProxy);
            var api = new CxPowerBoardApi();
            api.SetLcdBacklight(LcdBacklightLevel.Level3);
            api.RefreshSetting(PowerBoardSetting.Temperature);
            api.SetBlueToothEnabled(true);
            api.SetFlightModeEnabled(true);
            api.SetGsmEnabled(true);
            // The constructor accepts a null proxy as well.
            new TemperatureMonitor(null);
        }
    }
}
