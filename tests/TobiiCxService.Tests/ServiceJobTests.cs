/*
 * Tests drive the running service through its own API classes and through net.tcp clients, then
 * check the effect by reading the values the board holds with Board.ValuesOf, or set board values
 * first with Board.SetValues. Changes that should happen are awaited with RunningService.WaitFor,
 * while checks that something did not happen sleep a fixed time and then read the board. All tests
 * share one service, one board and the licence folder, so several put back the values they changed
 * for the tests that follow. [Collection("Service")] keeps these tests from running in parallel
 * with each other.
 */
using System.IO;
using System.Linq;
using System.Threading;
using Tobii.Cx.Common;
using Tobii.Cx.Common.Events;
using Tobii.Cx.Common.Licenses;
using Tobii.Cx.Common.Settings;
using Tobii.Cx.Service;
using Tobii.Cx.Service.PowerBoard;
using Xunit;
using Board = PowerBoardStandIn.PowerBoardStandIn;

namespace TobiiCxService.Tests
{
    /// <summary>The service's jobs, through its own classes, over net.tcp and against the board stand-in.</summary>
    [Collection("Service")]
    public class ServiceJobTests
    {
        private static string Value(string command)
        {
            // Only the first value is returned, so for TMP, which holds two, this gives the first
            // reading.
            return Board.ValuesOf(command)[0];
        }

        [Fact]
        public void StartsReadingTheSerialNumberAndOpeningTheApis()
        {
            // The serial number backup must match the expected serial before the board and the API
            // ports are checked.
            Assert.True(RunningService.WaitFor(() => new PowerBoardSettingsBackup().SerialNumber == RunningService.SerialNumber));
            Assert.True(Board.Current.IsOpen);
            Assert.All(RunningService.ApiPorts, port => Assert.True(RunningService.IsListening(port)));
        }

        [Fact]
        public void ASettingReachesTheBoardAndComesBackToSubscribers()
        {
            var sink = new EventSink();
            var client = EventSink.Open<IPowerBoardClient>(sink, 8741, "CxPowerBoardApi");
            // Without Subscribe the sink would receive no events.
            client.Subscribe();

            client.SetAudioChannel(AudioChannel.Left);

            Assert.True(RunningService.WaitFor(() => sink.Has(e => e is AudioChannelEventArgs && ((AudioChannelEventArgs)e).Channel == AudioChannel.Left)));
            // When the event has arrived the board is expected to already hold "1" for Left, so it
            // is read without waiting.
            Assert.Equal("1", Value("ACH"));
            // Setting Stereo, which the board holds as "3", leaves the channel where the other
            // tests expect it.
            client.SetAudioChannel(AudioChannel.Stereo);
            Assert.True(RunningService.WaitFor(() => Value("ACH") == "3"));
        }

        [Fact]
        public void TheFanModeCrossesTheApiToTheBoard()
        {
            // The sink is never subscribed, because only commands are sent.
            var client = EventSink.Open<IPowerBoardClient>(new EventSink(), 8741, "CxPowerBoardApi");

            client.SetFanMode(FanMode.On);
            Assert.True(RunningService.WaitFor(() => Value("FAN") == "1"));
            client.SetFanMode(FanMode.Automatic);
            Assert.True(RunningService.WaitFor(() => Value("FAN") == "0"));
        }

        [Fact]
        public void LicenceRulesGovernTheRadios()
        {
            var licensing = new CxLicensingApi();
            var api = new CxPowerBoardApi();
            // BLT starts at "0" so that a refused enable can be seen.
            Board.SetValues("BLT", "0");
            // This is checked only when no trial runs, because a running trial enables every
            // device.
            if (!licensing.IsTrying())
            {
                // Without a licence a radio is refused and the board is not asked.
                api.SetBlueToothEnabled(true);
                // A fixed wait is used because the check is that nothing changes.
                Thread.Sleep(500);
                Assert.Equal("0", Value("BLT"));
                Assert.False(licensing.DeviceEnabled(LicHardwareFlags.Bluetooth));
            }

            // A code is refused and leaves no licence file.
            int files = Directory.GetFiles(Licenses.LicenseFileFolder, "*.tlc").Length;
            // The file count before and after shows that a refused code writes nothing.
            Assert.False(licensing.AddLicense("AAAA-BBBB-CCCC-DDDD"));
            Assert.Equal(files, Directory.GetFiles(Licenses.LicenseFileFolder, "*.tlc").Length);

            // The trial, once started on this machine, gives up to 30 days and every device.
            bool triedBefore = licensing.HasTried();
            // StartTrial returns whether a trial is running; when it returns false, TrialTimeLeft
            // is expected to be 0.
            bool trying = licensing.StartTrial();
            Assert.Equal(trying, licensing.IsTrying());
            Assert.True(licensing.HasTried());
            // Only a first start is sure to give the full 30 days.
            if (!triedBefore)
            {
                Assert.True(trying);
                Assert.Equal(30, licensing.TrialTimeLeft());
            }
            if (trying)
            {
                Assert.InRange(licensing.TrialTimeLeft(), 1, 30);
                // The licence flags include FloatingLicence, but the available hardware modules
                // below do not.
                Assert.Equal(LicHardwareFlags.WLan | LicHardwareFlags.Gsm | LicHardwareFlags.Gps | LicHardwareFlags.Bluetooth
                             | LicHardwareFlags.EyeTracking | LicHardwareFlags.FloatingLicence, licensing.EnabledDevices());
                Assert.Equal(HwModules.WLan | HwModules.Gsm | HwModules.Gps | HwModules.Bluetooth | HwModules.EyeTracking,
                             api.GetAvailableModules());
                api.SetBlueToothEnabled(true);
                // Under the trial the enable is expected to reach the board.
                Assert.True(RunningService.WaitFor(() => Value("BLT") == "1"));
            }
            else
            {
                Assert.Equal(0, licensing.TrialTimeLeft());
            }
        }

        [Fact]
        public void FlightModeSwitchesTheRadiosOffAndRestoresThem()
        {
            var licensing = new CxLicensingApi();
            licensing.StartTrial();
            // Bluetooth may or may not be licensed here, so every Bluetooth expectation below
            // follows this value.
            bool licensed = licensing.DeviceEnabled(LicHardwareFlags.Bluetooth);
            var api = new CxPowerBoardApi();
            var proxy = ServiceLogic.PowerBoardProxy;
            // Flight mode is switched off first so the radios can be set to a known state, with
            // WRD expected to be "1" once WLan RF is disabled.
            api.SetFlightModeEnabled(false);
            api.SetBlueToothEnabled(true);
            api.SetWLanRfEnabled(false);
            Assert.True(RunningService.WaitFor(() => proxy.BluetoothEnabled == licensed && Value("WRD") == "1"));

            api.SetFlightModeEnabled(true);
            Assert.True(RunningService.WaitFor(() => Value("BLT") == "0"));
            // An enable during flight mode is expected to change only the state kept for
            // afterwards, not the board.
            api.SetBlueToothEnabled(true);
            // The settings file is read without waiting, so the test relies on it being written by
            // the time the call returns.
            var inFile = PowerBoardSettings.Deserialize().WirelessState;
            Assert.True(inFile.FlightModeState);
            Assert.Equal(licensed, inFile.FlightModeReturnState.BluetoothPriorToFlightMode);
            Assert.False(inFile.FlightModeReturnState.WLanPriorToFlightMode);
            // A fixed wait, since the check is that BLT stays "0".
            Thread.Sleep(500);
            Assert.Equal("0", Value("BLT"));

            // Leaving flight mode should restore Bluetooth to its licensed state and keep WRD at
            // "1".
            api.SetFlightModeEnabled(false);
            Assert.False(PowerBoardSettings.Deserialize().WirelessState.FlightModeState);
            Assert.True(RunningService.WaitFor(() => Value("BLT") == (licensed ? "1" : "0")));
            Assert.Equal("1", Value("WRD"));
        }

        [Fact]
        public void UtilityApiAnswersItsVersionAndKeepsAnApplicationAlive()
        {
            var sink = new EventSink();
            var client = EventSink.Open<IUtilityClient>(sink, 8743, "CxUtilityApi");
            client.Subscribe();

            Assert.Equal(Tobii.Internal.BuildInfo.VersionInfo.BuildName, client.ServerVersion());
            // The registration is expected in ServiceLogic.SessionStayAliveApplications as soon as
            // the call returns.
            client.AddSessionStayAliveApplication("InputListener", "/opt/InputListener.exe");

            Assert.Equal("/opt/InputListener.exe", ServiceLogic.SessionStayAliveApplications["InputListener"]);
            // Any event counts as the notification of the change.
            Assert.True(RunningService.WaitFor(() => sink.Received.Count > 0));
        }

        [Fact]
        public void AnInvalidSerialNumberIsRestoredFromTheBackupOnce()
        {
            var proxy = ServiceLogic.PowerBoardProxy;
            // The restore relies on the backup, so the test waits until the backup holds the
            // expected serial.
            Assert.True(RunningService.WaitFor(() => new PowerBoardSettingsBackup().SerialNumber == RunningService.SerialNumber));

            // An invalid serial is written to the board, and the refresh makes the proxy read it
            // so that the service writes the backup back.
            Board.SetValues("SER", "XX-1");
            proxy.RefreshSetting(PowerBoardSetting.SerialNumber);
            Assert.True(RunningService.WaitFor(() => Value("SER") == RunningService.SerialNumber));

            // A second invalid serial is expected to stay, because the restore happens only once.
            Board.SetValues("SER", "XX-2");
            proxy.RefreshSetting(PowerBoardSetting.SerialNumber);
            Thread.Sleep(1000);
            Assert.Equal("XX-2", Value("SER"));

            // The good serial is put back for the tests that follow.
            Board.SetValues("SER", RunningService.SerialNumber);
            proxy.RefreshSetting(PowerBoardSetting.SerialNumber);
        }

        [Fact]
        public void TheTemperatureMonitorWarnsWithinOneDegreeOfTheShutdownLimit()
        {
            var proxy = ServiceLogic.PowerBoardProxy;
            using (var log = new LogCapture())
            {
                // The second TMP value is the one compared: 58 is two below the limit of 60 and
                // gives no warning, while 59 is within one degree and does.
                Board.SetValues("TMP", "40", "58");
                proxy.RefreshSetting(PowerBoardSetting.ChassiTemperature);
                Board.SetValues("TMP", "40", "59");
                proxy.RefreshSetting(PowerBoardSetting.ChassiTemperature);

                Assert.True(RunningService.WaitFor(() => log.Contains("(59) is close to shutdown limit (60)")));
                Assert.False(log.Contains("(58)"));
            }
            // TMP is set far below the limit so later refreshes log no warning.
            Board.SetValues("TMP", "41", "36");
        }

        /// <summary>Readings with the power in auto mode use none of the watchdog's retries.</summary>
        [Fact]
        public void TheExternalPowerWatchdogRestoresAutoMode()
        {
            var proxy = ServiceLogic.PowerBoardProxy;
            int readings = 0;
            // Every ExternalPower event is counted, whichever thread raises it.
            proxy.Subscribe<PowerBoardEventArgs>(PowerBoardEvent.event_ExternalPower, (s, e) => Interlocked.Increment(ref readings));
            Board.SetValues("EXT", "2");

            new ExternalPowerWatchdog(proxy).Init();
            proxy.RefreshSetting(PowerBoardSetting.setting_ExternalPower);
            proxy.RefreshSetting(PowerBoardSetting.setting_ExternalPower);
            // At least three readings of "2" must arrive, two of them from the refreshes above.
            Assert.True(RunningService.WaitFor(() => readings >= 3));

            // A reading of "0" is expected to make the watchdog write "2" back to EXT.
            Board.SetValues("EXT", "0");
            proxy.RefreshSetting(PowerBoardSetting.setting_ExternalPower);
            Assert.True(RunningService.WaitFor(() => Value("EXT") == "2"));
        }
    }
}
