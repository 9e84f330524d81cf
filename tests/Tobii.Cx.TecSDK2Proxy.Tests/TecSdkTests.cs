/*
 * Checks the second SDK proxy against the client's static members: Init, pause toggling, track
 * status, public visibility and calibration. xUnit builds a new TecSdk for every test, but the
 * client state it changes stays from one test to the next.
 */
using Tobii.Cx.TecSDK2Proxy;
using Tobii.TecSDK.Client;
using Xunit;

// The SDK stand-in keeps static state: tests run one at a time and each sets what it starts from.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tobii.Cx.TecSDK2Proxy.Tests
{
    public class TecSdkTests
    {
        private readonly TecSdk sdk = new TecSdk();

        [Fact]
        public void InitReportsClientStateAndDoesNotInitTwice()
        {
            // Close comes first so the test starts uninitialized, whatever an earlier test left.
            sdk.Close();
            Assert.False(sdk.IsInitialized);
            Assert.False(sdk.IsConnectedToTracker);

            Assert.True(sdk.Init("first"));
            // A second Init still returns true, but it keeps the application name from the first.
            Assert.True(sdk.Init("second"));
            Assert.Equal("first", TecClient.ApplicationName);
            // With this proxy, Init alone connects to the tracker.
            Assert.True(sdk.IsConnectedToTracker);
        }

        [Fact]
        public void TogglePauseSwapsPassiveAndActiveOnly()
        {
            TecClient.InteractionMode = InteractionMode.Passive;
            sdk.TogglePause();
            Assert.Equal(InteractionMode.Active, TecClient.InteractionMode);
            sdk.TogglePause();
            Assert.Equal(InteractionMode.Passive, TecClient.InteractionMode);

            // Any mode other than Passive or Active is left as it is.
            TecClient.InteractionMode = InteractionMode.Invisible;
            sdk.TogglePause();
            Assert.Equal(InteractionMode.Invisible, TecClient.InteractionMode);
        }

        [Fact]
        public void ToggleTrackStatusShowsAndHides()
        {
            // The starting visibility is read rather than assumed, and two toggles must bring it
            // back to where it began.
            bool visible = TrackStatus.IsVisible;
            sdk.ToggleTrackStatus();
            Assert.Equal(!visible, TrackStatus.IsVisible);
            sdk.ToggleTrackStatus();
            Assert.Equal(visible, TrackStatus.IsVisible);
        }

        [Fact]
        public void PubliclyVisibleIsUpdatedInClientSettings()
        {
            // Both values are set in turn, so the check holds whatever the setting was before.
            foreach (bool value in new[] { true, false })
            {
                sdk.IsPubliclyVisible = value;
                Assert.Equal(value, sdk.IsPubliclyVisible);
                Assert.Equal(value, Settings.CurrentClient.GetSettings().PubliclyVisible);
            }
        }

        [Fact]
        public void CalibrationShowsResult()
        {
            // The profile asks for no result dialog, yet DoCalibration is expected to start
            // calibration with the dialog shown.
            Settings.CurrentUser.GetProfile().CalibrationSettings.ShowResultDialog = false;

            sdk.DoCalibration();

            Assert.True(Calibration.LastCalibrationSettings.ShowResultDialog);
        }
    }
}
