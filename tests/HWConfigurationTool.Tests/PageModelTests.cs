using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using Microsoft.Win32;
using Tobii.Cx.Client;
using Tobii.Cx.Common;
using Tobii.Cx.Common.Licenses;
using Tobii.Cx.HWConfigurationTool.ButtonCommands;
using Tobii.Cx.HWConfigurationTool.Units.PresentationLogic.Audio;
using Tobii.Cx.HWConfigurationTool.Units.PresentationLogic.Backlight;
using Tobii.Cx.HWConfigurationTool.Units.PresentationLogic.DeviceMode;
using Tobii.Cx.HWConfigurationTool.Units.PresentationLogic.Licenses;
using Tobii.Cx.HWConfigurationTool.Units.PresentationLogic.Safety;
using Tobii.Cx.HWConfigurationTool.Units.PresentationLogic.Switches;
using Tobii.Cx.HWConfigurationTool.Utils;
using Tobii.Cx.Service;
using Xunit;
using Board = PowerBoardStandIn.PowerBoardStandIn;
using Resources = Tobii.Cx.HWConfigurationTool.Properties.Resources;
using AppSettings = Tobii.Cx.HWConfigurationTool.Properties.Settings;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HWConfigurationTool.Tests
{
    /// <summary>The service started in-process against the board stand-in, with CxApi and LicensingApi connected.</summary>
    public sealed class RunningService : IDisposable
    {
        private readonly ServiceLogic _logic = new ServiceLogic();
        private readonly Thread _worker;

        public RunningService()
        {
            // Built before the service's threads start: Mono's channel factories read the types of
            // every loaded assembly and fail on a serializer assembly still being emitted.
            new System.Xml.Serialization.XmlSerializer(typeof(Tobii.Cx.Common.Settings.PowerBoardSettings));
            _worker = new Thread(_logic.ServiceWorkerMethod) { IsBackground = true };
            _worker.Start();
            Assert.True(PageModelTests.WaitFor(() => ServiceLogic.PowerBoardProxy != null && ServiceLogic.SafetySettings != null));
            CxApi.Instance.Connect(new List<PowerBoardSetting>());
            LicensingApi.Instance.Connect();
        }

        public void Dispose()
        {
            CxApi.Instance.Disconnect();
            LicensingApi.Instance.Disconnect();
            _logic.Stop();
            _worker.Join(10000);
        }
    }

    /// <summary>
    /// Every test runs after the service has started and the clients have connected: Mono's WCF
    /// looks the contracts up in every loaded assembly, and once this program's assembly, whose
    /// types derive from WPF's, is loaded, that lookup fails. So the tests name the program's types
    /// only inside their bodies.
    /// </summary>
    [CollectionDefinition("Service")]
    public class ServiceCollection : ICollectionFixture<RunningService>
    {
    }

    /// <summary>
    /// The page models against the service and the board: a change reaches the board, Cancel
    /// (RevertSettings, then OnViewClosing) writes back the value the page opened with.
    /// </summary>
    [Collection("Service")]
    public class PageModelTests
    {
        public static bool WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
            {
                Thread.Sleep(100);
            }
            return condition();
        }

        /// <summary>Sets a value on the board itself and waits until CxApi mirrors it.</summary>
        private static void OnBoard(string command, PowerBoardSetting setting, string value, Func<bool> mirrored)
        {
            Board.SetValues(command, value);
            CxApi.Instance.RefreshSetting(setting);
            Assert.True(WaitFor(mirrored));
        }

        private static bool BoardHolds(string command, string value)
        {
            return WaitFor(() => Board.ValuesOf(command)[0] == value);
        }

        [Fact]
        public void AudioAndBacklightRevertToTheValueTheyOpenedWith()
        {
            OnBoard("ACH", PowerBoardSetting.AudioChannel, "3", () => CxApi.Instance.AudioChannel == AudioChannel.Stereo);
            OnBoard("LCB", PowerBoardSetting.LcdBacklightLevel, "4", () => CxApi.Instance.LcdBacklightLevel == LcdBacklightLevel.Level4);
            var audio = new AudioModel();
            var backlight = new BacklightModel();

            audio.AudioChannel = AudioChannel.Left;
            Assert.True(BoardHolds("ACH", "1"));
            Assert.True(WaitFor(() => audio.AudioChannelLeft));
            audio.AudioChannel = AudioChannel.Right;
            Assert.True(BoardHolds("ACH", "2"));
            backlight.BacklightLevel = 7;
            Assert.True(BoardHolds("LCB", "7"));
            Assert.True(WaitFor(() => backlight.BacklightLevel == 7));
            backlight.BacklightLevel = 2;
            Assert.True(BoardHolds("LCB", "2"));
            Assert.True(WaitFor(() => backlight.BacklightLevel == 2));

            audio.RevertSettings = true;
            audio.OnViewClosing();
            backlight.RevertSettings = true;
            backlight.OnViewClosing();
            Assert.True(BoardHolds("ACH", "3"));
            Assert.True(BoardHolds("LCB", "4"));

            // OK keeps the change.
            var kept = new BacklightModel();
            kept.BacklightLevel = 6;
            Assert.True(WaitFor(() => kept.BacklightLevel == 6));
            kept.OnViewClosing();
            Thread.Sleep(300);
            Assert.Equal("6", Board.ValuesOf("LCB")[0]);
        }

        [Fact]
        public void SwitchRoutingBitsReachTheBoardAndRevertTogether()
        {
            OnBoard("PSW", PowerBoardSetting.PowerSwitch, "0", () => CxApi.Instance.PowerSwitchRouting == PowerSwitchRouting.None);
            // SwitchesModel's constructor reads the switch commands through SwitchSettings.Deserialize,
            // whose retry names WPF's Application and Dispatcher: under Mono it cannot run (nor can
            // ButtonsModel's). The model is then made without it, with empty switch commands and no
            // routing snapshot taken yet, as the constructor leaves them.
            SwitchesModel switches;
            try
            {
                switches = new SwitchesModel();
            }
            catch (FileNotFoundException e)
            {
                Assert.Contains("PresentationFramework", e.Message);
                switches = (SwitchesModel)FormatterServices.GetUninitializedObject(typeof(SwitchesModel));
                typeof(SwitchesModel).GetField("_settings", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(switches, new SwitchSettings());
                typeof(SwitchesModel).GetField("_revertPowerSettings", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(switches, -1);
            }
            var leftOver = Path.Combine(Settings.SettingsFilenamePath, SwitchSettings.SettingsFilename + ".tmp");

            switches.PowerUpOnSwitch1 = true;
            Assert.True(BoardHolds("PSW", "1"));
            Assert.True(WaitFor(() => switches.PowerUpOnSwitch1));
            switches.PowerDownOnSwitch2 = true;
            Assert.True(BoardHolds("PSW", "9"));
            Assert.True(WaitFor(() => switches.PowerDownOnSwitch2 && !switches.PowerUpOnSwitch2 && !switches.PowerDownOnSwitch1));

            switches.RevertSettings = true;
            try
            {
                switches.OnViewClosing();
            }
            finally
            {
                // Saving the switch commands fails here at FlushFileBuffers (kernel32), leaving its temporary file.
                File.Delete(leftOver);
            }
            Assert.True(BoardHolds("PSW", "0"));
        }

        [Fact]
        public void SafetyChoicesAreSavedOnOkWithTheirPermanence()
        {
            const string user = "HWConfigurationToolTests";
            var safetySettings = ServiceLogic.SafetySettings;
            var savedUser = safetySettings.CurrentUser;
            var savedPermanence = MiscUtils.SafetySaveChangesForFutureSessions;
            safetySettings.CurrentUser = user;
            try
            {
                CxApi.Instance.SetMountedModeAllow(0, false);
                CxApi.Instance.SetSpeakerOperationAllow(0, false);
                Assert.True(WaitFor(() => CxApi.Instance.MountedModeAllow == 0 && CxApi.Instance.SpeakerOperationAllow == 0));

                var safety = new SafetyModel();
                Assert.False(safety.SettingsChanged);
                safety.MountedModeAllow = true;
                Assert.True(safety.SettingsChanged);
                safety.MountedModeAllow = false;
                Assert.False(safety.SettingsChanged);

                // Cancel restores the local choices and sends nothing.
                safety.SpeakerOperationAllow = true;
                safety.RevertSettings = true;
                safety.OnViewClosing();
                Assert.False(safety.SpeakerOperationAllow);
                Assert.False(safety.SettingsChanged);
                Thread.Sleep(300);
                Assert.Equal("0", Board.ValuesOf("SOA")[0]);

                // OK with "keep for future sessions": the board and the user's stored consent.
                safety.MountedModeAllow = true;
                safety.SpeakerOperationAllow = true;
                safety.SaveSettingsPermanent = true;
                safety.RevertSettings = false;
                safety.OnViewClosing();
                Assert.True(BoardHolds("MMA", "281983"));
                Assert.True(BoardHolds("SOA", "378458"));
                Assert.True(safetySettings.GetMountedModeAllow(user));
                Assert.True(safetySettings.GetSpeakerOperationAllow(user));
                Assert.True(MiscUtils.SafetySaveChangesForFutureSessions);
                Assert.False(safety.SettingsChanged);
                // The board's answers come back in order; once the second is mirrored, the model has taken both.
                Assert.True(WaitFor(() => CxApi.Instance.SpeakerOperationAllow == SafetyModel.SpeakerOperationAllowValue));

                // Without permanence only the board changes.
                safety.MountedModeAllow = false;
                safety.SaveSettingsPermanent = false;
                safety.SaveSafetySettings();
                Assert.True(BoardHolds("MMA", "0"));
                // Both permissions are sent again whenever one changed.
                Assert.Equal("378458", Board.ValuesOf("SOA")[0]);
                Assert.True(safetySettings.GetMountedModeAllow(user));
                Assert.False(MiscUtils.SafetySaveChangesForFutureSessions);
            }
            finally
            {
                CxApi.Instance.SetMountedModeAllow(0, false);
                CxApi.Instance.SetSpeakerOperationAllow(0, false);
                MiscUtils.SafetySaveChangesForFutureSessions = savedPermanence;
                safetySettings.CurrentUser = savedUser;
                using (var safetyKey = Registry.LocalMachine.OpenSubKey(@"Software\Tobii\C-Series\Safety", true))
                {
                    if (safetyKey != null)
                    {
                        safetyKey.DeleteSubKeyTree(user, false);
                    }
                }
            }
        }

        [Fact]
        public void LicenceDataShowsTheTrialOrNothingWhenNoCodeIsAccepted()
        {
            var service = new CxLicensingApi();
            Assert.True(WaitFor(() => service.GetLicenseData() != null));
            var licenses = new LicensesModel();

            // The codes cannot be verified here: every code is refused and no licence is listed.
            Assert.False(licenses.AddLicense("AAAAA-BBBBB-CCCCC-DDDDD"));
            Assert.Empty(service.GetLicenseData());

            var expected = service.IsTrying() ? string.Format("Trial: {0} days left.", service.TrialTimeLeft()) : "\u00A0";
            Assert.Equal(expected, licenses.WLanLicenseData);
            Assert.Equal(expected, licenses.BluetoothLicenseData);
            Assert.Equal(expected, licenses.IrLicenseData);
            Assert.Equal(expected, licenses.GsmLicenseData);
            Assert.Equal(expected, licenses.GpsLicenseData);
            Assert.Equal(service.IsTrying(), LicensingApi.Instance.DeviceEnabled(LicHardwareFlags.Gps));
        }

        [Fact]
        public void TheDeviceModePageAnnouncesEachNewTemperature()
        {
            var model = new DeviceModeModel();
            var changed = new List<string>();
            model.PropertyChanged += (s, e) => { lock (changed) changed.Add(e.PropertyName); };

            Board.SetValues("TMP", "43", "51");
            CxApi.Instance.RefreshSetting(PowerBoardSetting.Temperature);

            Assert.True(WaitFor(() => { lock (changed) return changed.Contains("BoardTemperature") && changed.Contains("ChassisTemperature"); }));
            Assert.Equal(43, model.BoardTemperature);
            Assert.Equal(51, model.ChassisTemperature);
            model.OnViewClosing();
        }
    }

    [Collection("Service")]
    public class PropertiesTests
    {
        [Fact]
        public void TheCultureSettingsAreEmptyAndTheImagesReadBack()
        {
            Assert.Equal(string.Empty, AppSettings.Default.CurrentUserCulture);
            Assert.Equal(string.Empty, AppSettings.Default.ApplicationCulture);

            Assert.Equal(16, Resources.Icon.Width);
            Assert.Equal(64, Resources.Wireless_64x64.Width);
            Assert.Equal(32, Resources.Brighter_32x32.Height);
            Assert.NotNull(Resources.OnScreenKeyboardBitmap);
        }
    }
}
