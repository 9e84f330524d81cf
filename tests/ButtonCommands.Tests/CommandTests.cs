/*
 * Tests the button-command settings, the hardware commands and an eye-tracking command.
 * SettingsTests round-trip settings through XmlSerializer and check the recent-application and
 * unique-list rules; HardwareCommandTests share one RunningService fixture that starts the service
 * worker and connects CxApi, then set values on PowerBoardStandIn's static Current board and watch
 * CxApi follow; EyeTrackingCommandTests reads the SDK's static state by reflection. Parallel runs
 * are turned off for the whole assembly because the board, CxApi.Instance and the settings file
 * are shared by the whole process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using Tobii.Cx.Client;
using Tobii.Cx.Common;
using Tobii.Cx.Common.Licenses;
using Tobii.Cx.HWConfigurationTool.ButtonCommands;
using Tobii.Cx.HWConfigurationTool.ButtonCommands.Commands;
using Tobii.Cx.HWConfigurationTool.ButtonCommands.Commands.Applications;
using Tobii.Cx.HWConfigurationTool.ButtonCommands.Commands.Backlight;
using Tobii.Cx.HWConfigurationTool.ButtonCommands.Commands.EyeTracking;
using Tobii.Cx.HWConfigurationTool.ButtonCommands.Commands.Input;
using Tobii.Cx.HWConfigurationTool.ButtonCommands.Commands.Wireless;
using Tobii.Cx.HWConfigurationTool.Utils.TecSDK;
using Tobii.Cx.Service;
using Xunit;
using Board = PowerBoardStandIn.PowerBoardStandIn;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ButtonCommands.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// Serializes through a serializer built for the base Settings type, so the derived class
        /// written must be declared to it through XmlInclude, or Serialize throws; callers cast the
        /// result back to the type they wrote.
        /// </summary>
        private static Settings WriteAndRead(Settings settings)
        {
            var serializer = new XmlSerializer(typeof(Settings));
            var stream = new MemoryStream();
            serializer.Serialize(stream, settings);
            // Serialize leaves the stream at its end; rewinding lets Deserialize read the document
            // from its start.
            stream.Position = 0;
            return (Settings)serializer.Deserialize(stream);
        }

        [Fact]
        public void EveryCommandSurvivesASaveAndALoad()
        {
            // The command types are read from the XmlInclude attributes on Command, abstract ones
            // dropped; the count 18 fails the test whenever that list grows or shrinks, so a new
            // command must also be counted here.
            var commandTypes = typeof(Command).GetCustomAttributes(typeof(XmlIncludeAttribute), false)
                .Cast<XmlIncludeAttribute>().Select(a => a.Type).Where(t => !t.IsAbstract).ToList();
            Assert.Equal(18, commandTypes.Count);

            foreach (var type in commandTypes)
            {
                // Each type needs a public parameterless constructor, both for Activator here and
                // for XmlSerializer when it reads the command back.
                var command = (Command)Activator.CreateInstance(type);
                command.PlaySound = true;
                var buttons = (ButtonSettings)WriteAndRead(new ButtonSettings { BButtonCommand = command });
                var switches = (SwitchSettings)WriteAndRead(new SwitchSettings { Switch2Command = command });

                Assert.IsType(type, buttons.BButtonCommand);
                Assert.True(buttons.BButtonCommand.PlaySound);
                // A slot left unset must come back null rather than filled with some default
                // command.
                Assert.Null(buttons.AButtonCommand);
                Assert.IsType(type, switches.Switch2Command);
            }

            var read = (ButtonSettings)WriteAndRead(new ButtonSettings
            {
                AButtonCommand = new SendKeystrokeCommand(new Keystroke(Keys.F5)),
                BButtonCommand = new SendMouseClickCommand(new MouseClick(MouseButtons.Right)),
                CButtonCommand = new RunApplicationCommand("/usr/bin/speech", "--fast")
            });
            Assert.Equal(Keys.F5, ((SendKeystrokeCommand)read.AButtonCommand).Keystroke.Key);
            Assert.Equal(MouseButtons.Right, ((SendMouseClickCommand)read.BButtonCommand).MouseClick.MouseButton);
            // Assert.Equal on two separate instances passes only if RunApplicationCommand's Equals
            // compares contents rather than references.
            Assert.Equal(new RunApplicationCommand("/usr/bin/speech", "--fast"), read.CButtonCommand);
            Assert.Equal("hello", ((SendText)((SwitchSettings)WriteAndRead(new SwitchSettings { Switch1Command = new SendText("hello") })).Switch1Command).Text);
        }

        [Fact]
        public void RecentApplicationsAreMostRecentFirstWithoutDuplicatesUpToTheCap()
        {
            var recent = new RecentApplicationsSettings { MaxNumberRecentApplications = 3 };
            foreach (var name in new[] { "a", "b", "c", "a", "d" })
            {
                // Traced with a cap of 3: a, b, c give c, b, a; the second a moves to the front,
                // giving a, c, b; d then pushes b off the end, leaving d, a, c.
                recent.AddRecentApplication(new RunApplicationCommand("/opt/" + name, null));
            }

            Assert.Equal(new[] { "/opt/d", "/opt/a", "/opt/c" }, recent.RecentApplications.Select(a => a.ApplicationPath));
            var read = (RecentApplicationsSettings)WriteAndRead(recent);
            Assert.Equal(3, read.MaxNumberRecentApplications);
            // Compared element by element, relying on the same value equality of
            // RunApplicationCommand.
            Assert.Equal(recent.RecentApplications, read.RecentApplications);
        }

        [Fact]
        public void EveryLetterAndDigitKeyIsOffered()
        {
            var offered = Keystroke.AllKeystrokes.Select(k => k.Key).ToList();
            // The loops rely on Keys.A to Keys.Z and Keys.D0 to Keys.D9 being contiguous in the
            // Keys enum, as they are (65 to 90 and 48 to 57).
            for (Keys key = Keys.A; key <= Keys.Z; key++)
            {
                Assert.Contains(key, offered);
            }
            for (Keys key = Keys.D0; key <= Keys.D9; key++)
            {
                Assert.Contains(key, offered);
            }
        }

        /// <summary>A file caught half written by another program's save is read on a later attempt.</summary>
        [Fact]
        public void AHalfWrittenFileIsReadOnALaterAttempt()
        {
            // Uses the real settings location and file name, so whatever file is there is
            // overwritten and then deleted in the finally block.
            string path = Path.Combine(Settings.SettingsFilenamePath, RecentApplicationsSettings.SettingsFilename);
            // A truncated document that XmlSerializer cannot parse.
            File.WriteAllText(path, "<?xml version=\"1.0\"?><Settings");
            // The writer replaces it with a complete file after 200 ms; the 7 asserted below can
            // come only from that file, so Deserialize must keep retrying past the failed read.
            var writer = new Thread(() =>
            {
                Thread.Sleep(200);
                using (var file = File.Create(path))
                {
                    new XmlSerializer(typeof(Settings)).Serialize(file, new RecentApplicationsSettings { MaxNumberRecentApplications = 7 });
                }
            });
            writer.Start();
            try
            {
                Assert.Equal(7, RecentApplicationsSettings.Deserialize(3).MaxNumberRecentApplications);
            }
            finally
            {
                // Joined before the delete, so the writer cannot recreate the file after it has
                // been removed.
                writer.Join();
                File.Delete(path);
            }
        }

        [Fact]
        public void AUniqueListAddsEachItemOnce()
        {
            // The collection initializer also goes through Add, so the starting items obey the
            // same rule; AddRange then skips both the existing y and the second z.
            var list = new UniqueList<string> { "x", "y" };
            list.Add("x");
            list.AddRange(new[] { "y", "z", "z" });

            Assert.Equal(new[] { "x", "y", "z" }, list);
            // Pins the number of alternate input device names a new ButtonSettings starts with.
            Assert.Equal(4, new ButtonSettings().AlternateInputDeviceNames.Count);
        }
    }

    /// <summary>The service started in-process against the board stand-in, with CxApi connected.</summary>
    public sealed class RunningService : IDisposable
    {
        private readonly ServiceLogic _logic = new ServiceLogic();
        private readonly Thread _worker;

        public RunningService()
        {
            // Built before the service's threads start: Mono's channel factories read the types of
            // every loaded assembly and fail on a serializer assembly still being emitted.
            new System.Xml.Serialization.XmlSerializer(typeof(Tobii.Cx.Common.Settings.PowerBoardSettings));
            // IsBackground keeps a worker that outlasts the 10-second Join in Dispose from holding
            // the test process open.
            _worker = new Thread(_logic.ServiceWorkerMethod) { IsBackground = true };
            _worker.Start();
            // The service is ready for clients once its static PowerBoardProxy and SafetySettings
            // are set; WaitFor gives it about 10 seconds.
            Assert.True(HardwareCommandTests.WaitFor(() => ServiceLogic.PowerBoardProxy != null && ServiceLogic.SafetySettings != null));
            CxApi.Instance.Connect(new List<PowerBoardSetting>());
        }

        public void Dispose()
        {
            // Teardown runs in the reverse order of the constructor: the client first, then the
            // service, then the wait for its thread.
            CxApi.Instance.Disconnect();
            _logic.Stop();
            _worker.Join(10000);
        }
    }

    /// <summary>The hardware commands through CxApi against the service and the board stand-in.</summary>
    public class HardwareCommandTests : IClassFixture<RunningService>
    {
        /// <summary>
        /// Checks up to 100 times with 100 ms sleeps between, about 10 seconds, then returns one
        /// final check, so a condition that turns true during the last sleep still passes.
        /// </summary>
        public static bool WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
            {
                Thread.Sleep(100);
            }
            return condition();
        }

        /// <summary>
        /// Puts the level on the board, asks CxApi to read it back and waits until the client shows
        /// it; level must be digits whose number maps onto LcdBacklightLevel.
        /// </summary>
        private static void BoardLevel(string level)
        {
            Board.SetValues("LCB", level);
            CxApi.Instance.RefreshSetting(PowerBoardSetting.LcdBacklightLevel);
            Assert.True(WaitFor(() => CxApi.Instance.LcdBacklightLevel == (LcdBacklightLevel)int.Parse(level)));
        }

        [Fact]
        public void BacklightCommandsStepTheLevelAndStopAtTheEnds()
        {
            BoardLevel("8");
            new IncreaseBacklightCommand().ExecuteCommand();
            Assert.True(WaitFor(() => CxApi.Instance.LcdBacklightLevel == LcdBacklightLevel._9));
            Assert.Equal("9", Board.ValuesOf("LCB")[0]);
            new IncreaseBacklightCommand().ExecuteCommand();
            // At level 9 nothing should change, so there is no change to wait for; a fixed pause
            // gives any write time to reach the board before checking it is still 9.
            Thread.Sleep(500);
            Assert.Equal("9", Board.ValuesOf("LCB")[0]);

            BoardLevel("1");
            new DecreaseBacklightCommand().ExecuteCommand();
            Assert.True(WaitFor(() => CxApi.Instance.LcdBacklightLevel == LcdBacklightLevel._0));
            // The board moves to 5 without a refresh, so CxApi still holds 0; the board staying at
            // 5 shows that Decrease works from the client's level, already at the bottom, and
            // sends nothing.
            Board.SetValues("LCB", "5");
            new DecreaseBacklightCommand().ExecuteCommand();
            Thread.Sleep(500);
            Assert.Equal("5", Board.ValuesOf("LCB")[0]);
        }

        [Fact]
        public void ARadioToggleReachesTheBoardWhenLicensed()
        {
            // The service's tests start the trial; this one takes the licence as it finds it.
            bool licensed = new CxLicensingApi().DeviceEnabled(LicHardwareFlags.Bluetooth);
            Board.SetValues("BLT", "0");
            CxApi.Instance.RefreshSetting(PowerBoardSetting.Bluetooth);
            Assert.True(WaitFor(() => !CxApi.Instance.BlueToothEnabled));

            new ToggleBluetoothCommand().ExecuteCommand();

            Assert.True(WaitFor(() => CxApi.Instance.BlueToothEnabled == licensed));
            // When unlicensed, the wait above passes at once because Bluetooth was already off, so
            // this pause gives a write that must not happen time to show on the board.
            Thread.Sleep(300);
            Assert.Equal(licensed ? "1" : "0", Board.ValuesOf("BLT")[0]);
        }
    }

    /// <summary>
    /// An eye-tracking command through the SDK loader, with both SDK stand-ins in the private cache
    /// that the build prepares and MONO_GAC_PREFIX names.
    /// </summary>
    public class EyeTrackingCommandTests
    {
        [Fact]
        public void TheLoaderTakesTheHighestSdkAndTheCommandPausesTracking()
        {
            // TecSdk chooses among the SDKs present; the asserted type is the TecSDK2 proxy, the
            // higher of the two.
            var sdk = TecSdkHelper.TecSdk;
            Assert.IsType<Tobii.Cx.TecSDK2Proxy.TecSdk>(sdk);
            // The stand-in's state, read through the assembly that the proxy binds to.
            var client = Assembly.Load(sdk.GetType().Assembly.GetReferencedAssemblies().Single(n => n.Name == "Tobii.TecSDK.Client"));
            var mode = client.GetType("Tobii.TecSDK.Client.TecClient").GetProperty("InteractionMode");
            // Tracking starts Active; the toggle must switch it to Passive and leave the SDK
            // initialized.
            Assert.Equal("Active", mode.GetValue(null).ToString());

            new TogglePauseCommand().ExecuteCommand();

            Assert.True(sdk.IsInitialized);
            Assert.Equal("Passive", mode.GetValue(null).ToString());
        }
    }
}
