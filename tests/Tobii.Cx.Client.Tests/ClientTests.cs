/*
 * Exercises CxApi, LicensingApi and UtilityApi against the service running in this process, with
 * PowerBoardStandIn answering on the serial line. The clients are process-wide singletons, so each
 * test connects only when needed and mostly leaves the connection open; values are checked against
 * the board's stored strings or the service's own objects. Tests in the Service collection run one
 * at a time, so these shared singletons and the board are never used by two tests at once.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using Tobii.Cx.Common;
using Tobii.Cx.Common.Licenses;
using Tobii.Cx.Service;
using Xunit;
using Board = PowerBoardStandIn.PowerBoardStandIn;

namespace Tobii.Cx.Client.Tests
{
    /// <summary>The three clients against the real service, in-process, and the board stand-in.</summary>
    [Collection("Service")]
    public class ClientTests
    {
        private static void ConnectCx()
        {
            // An earlier test may have left CxApi connected or disconnected it, as the first test
            // here does, so Connect is called only when needed.
            if (!CxApi.Instance.IsConnected)
            {
                CxApi.Instance.Connect(new List<PowerBoardSetting>());
            }
            Assert.True(CxApi.Instance.IsConnected);
        }

        private static void ConnectLicensing()
        {
            if (!LicensingApi.Instance.IsConnected)
            {
                LicensingApi.Instance.Connect();
            }
            Assert.True(LicensingApi.Instance.IsConnected);
        }

        /// <summary>The names of the PropertyChanged events CxApi raises while attached.</summary>
        private sealed class Changes : List<string>
        {
            /// <summary>
            /// Subscribes on construction; Detach must run, as the tests do in finally, or the
            /// handler keeps collecting names after the test ends.
            /// </summary>
            public Changes()
            {
                CxApi.Instance.PropertyChanged += OnChanged;
            }

            public bool Has(string name)
            {
                // Locked because PropertyChanged can arrive on another thread while the test reads
                // the list.
                lock (this) return Contains(name);
            }

            public void Detach()
            {
                CxApi.Instance.PropertyChanged -= OnChanged;
            }

            private void OnChanged(object sender, PropertyChangedEventArgs e)
            {
                lock (this) Add(e.PropertyName);
            }
        }

        [Fact]
        public void CxApiConnectsReadsTheBoardAndDisconnects()
        {
            ConnectCx();

            // Each value is compared with the string the board holds for SER, VER and STL, waiting
            // because CxApi fills them in after connecting.
            Assert.True(RunningService.WaitFor(() => CxApi.Instance.SerialNumber == Board.ValuesOf("SER")[0]));
            Assert.True(RunningService.WaitFor(() => CxApi.Instance.FirmwareVersion == Board.ValuesOf("VER")[0]));
            Assert.True(RunningService.WaitFor(() => CxApi.Instance.ShutdownTemperatureLimitPortable.ToString() == Board.ValuesOf("STL")[0]));
            var radios = LicHardwareFlags.WLan | LicHardwareFlags.Gsm | LicHardwareFlags.Gps | LicHardwareFlags.Bluetooth;
            // UnitHasNoRadioModules must be true exactly when none of WLan, Gsm, Gps and Bluetooth
            // is licensed.
            Assert.Equal((CxLicensingApi.LicensedHardware() & radios) == 0, CxApi.Instance.UnitHasNoRadioModules);

            var watch = Stopwatch.StartNew();
            CxApi.Instance.Disconnect();
            Assert.False(CxApi.Instance.IsConnected);
            // Disconnect must return within 5 seconds.
            Assert.InRange(watch.ElapsedMilliseconds, 0, 5000);
        }

        [Fact]
        public void ASetterReachesTheBoardAndThePropertyFollowsTheEvent()
        {
            ConnectCx();
            Assert.True(RunningService.WaitFor(() => ((int)CxApi.Instance.AudioChannel).ToString() == Board.ValuesOf("ACH")[0]));
            // Picks the opposite channel so the set is a real change that reaches the board and
            // raises PropertyChanged.
            var target = CxApi.Instance.AudioChannel == AudioChannel.Left ? AudioChannel.Right : AudioChannel.Left;
            var changes = new Changes();
            try
            {
                CxApi.Instance.AudioChannel = target;

                Assert.True(RunningService.WaitFor(() => CxApi.Instance.AudioChannel == target));
                // The board stores the enum's numeric value as text.
                Assert.Equal(((int)target).ToString(), Board.ValuesOf("ACH")[0]);
                Assert.True(changes.Has("AudioChannel"));

                // A routing bit: the bit property and the routing both follow the board.
                Assert.True(RunningService.WaitFor(() => ((int)CxApi.Instance.PowerSwitchRouting).ToString() == Board.ValuesOf("PSW")[0]));
                bool up2 = CxApi.Instance.PowerUpOnSwitch2;
                // Both PowerUpOnSwitch2 and PowerSwitchRouting must be raised, while
                // PowerUpOnSwitch1, left as it was, must not.
                CxApi.Instance.PowerUpOnSwitch2 = !up2;
                Assert.True(RunningService.WaitFor(() => CxApi.Instance.PowerUpOnSwitch2 == !up2));
                Assert.Equal(((int)CxApi.Instance.PowerSwitchRouting).ToString(), Board.ValuesOf("PSW")[0]);
                Assert.True(changes.Has("PowerUpOnSwitch2") && changes.Has("PowerSwitchRouting"));
                Assert.False(changes.Has("PowerUpOnSwitch1"));
            }
            finally
            {
                changes.Detach();
            }
        }

        [Fact]
        public void ABoardValueRefreshedReachesTheProperty()
        {
            ConnectCx();
            // Offsets of 7 and 3 make both values differ from what CxApi holds, so the refresh
            // raises events; TMP holds the board temperature, then the chassis one.
            int board = CxApi.Instance.BoardTemperature + 7;
            int chassis = CxApi.Instance.ChassiTemperature + 3;
            Board.SetValues("TMP", board.ToString(), chassis.ToString());
            var changes = new Changes();
            try
            {
                CxApi.Instance.RefreshSetting(PowerBoardSetting.Temperature);

                Assert.True(RunningService.WaitFor(() => CxApi.Instance.BoardTemperature == board && CxApi.Instance.ChassiTemperature == chassis));
                Assert.True(changes.Has("BoardTemperature") && changes.Has("ChassiTemperature"));
            }
            finally
            {
                changes.Detach();
            }
        }

        [Fact]
        public void LicensingApiReportsTheServicesTrialAndRefusesACode()
        {
            ConnectLicensing();
            var service = new CxLicensingApi();

            // The service runs in this process, so CxLicensingApi gives its own answers to compare
            // with the client's; missing license data counts as zero entries.
            Assert.Equal(service.IsTrying(), LicensingApi.Instance.IsTrying);
            Assert.Equal(service.TrialTimeLeft(), LicensingApi.Instance.TrialTimeLeft);
            Assert.Equal(service.DeviceEnabled(LicHardwareFlags.Bluetooth), LicensingApi.Instance.DeviceEnabled(LicHardwareFlags.Bluetooth));
            Assert.Equal(service.GetLicenseData()?.Count ?? 0, LicensingApi.Instance.GetLicenseData()?.Count ?? 0);
            // A made-up code must be refused.
            Assert.False(LicensingApi.Instance.AddLicense("AAAA-BBBB-CCCC-DDDD"));
        }

        [Fact]
        public void ALicenceChangeReachesASubscribedHandler()
        {
            ConnectLicensing();
            var received = new List<LicenseEventArgs>();
            // The handler adds under a lock because events arrive on another thread than the
            // test's.
            LicensingApi.Instance.Subscribe((sender, e) => { lock (received) received.Add(e); });

            // This code is refused, as the test above asserts, yet a LicenseChanged event is still
            // expected.
            LicensingApi.Instance.AddLicense("AAAA-BBBB-CCCC-DDDD");

            Assert.True(RunningService.WaitFor(() => { lock (received) return received.Count > 0; }));
            Assert.Equal(LicensingEvent.event_LicenseChanged, received[0].licEvent);
        }

        [Fact]
        public void UtilityApiRegistersAnApplication()
        {
            if (!UtilityApi.Instance.IsConnected)
            {
                UtilityApi.Instance.Connect();
            }

            UtilityApi.Instance.AddSessionStayAliveApplication("ClientTestsApp", "/opt/ClientTestsApp.exe");

            // Read straight from the service's static dictionary, reachable because the service
            // runs in this process.
            Assert.Equal("/opt/ClientTestsApp.exe", ServiceLogic.SessionStayAliveApplications["ClientTestsApp"]);
        }
    }
}
