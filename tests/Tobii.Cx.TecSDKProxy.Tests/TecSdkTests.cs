/*
 * Checks the first SDK proxy through the older client's static Interaction, TrackStatus,
 * SettingsManager and Calibration members. Unlike the second proxy, Init does not connect.
 * StartServerProcess must run before IsConnectedToTracker reports true, and Close clears both the
 * initialized and the connected state.
 */
using Tobii.Cx.TecSDKProxy;
using Tobii.TecSDK.Client.Utilities;
using Tobii.TecSDK.Core.Interaction;
using Xunit;

// The SDK stand-in keeps static state: tests run one at a time and each sets what it starts from.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tobii.Cx.TecSDKProxy.Tests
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

            Assert.True(sdk.Init("first"));
            // A second Init returns true but keeps the application name from the first.
            Assert.True(sdk.Init("second"));
            Assert.Equal("first", TecClient.ApplicationName);

            sdk.StartServerProcess();
            Assert.True(sdk.IsConnectedToTracker);
            // After Close the next test starts neither initialized nor connected.
            sdk.Close();
            Assert.False(sdk.IsInitialized);
            Assert.False(sdk.IsConnectedToTracker);
        }

        [Fact]
        public void TogglePauseSwapsNoneAndIntelligentOnly()
        {
            Interaction.InteractionMode = InteractionMode.None;
            sdk.TogglePause();
            Assert.Equal(InteractionMode.Intelligent, Interaction.InteractionMode);
            sdk.TogglePause();
            Assert.Equal(InteractionMode.None, Interaction.InteractionMode);

            // Continuous is neither of the two modes the toggle swaps, so it stays.
            Interaction.InteractionMode = InteractionMode.Continuous;
            sdk.TogglePause();
            Assert.Equal(InteractionMode.Continuous, Interaction.InteractionMode);
        }

        [Fact]
        public void ToggleTrackStatusShowsAndHides()
        {
            // The visibility is read first, because the static value may be either one when the
            // test starts.
            bool visible = TrackStatus.IsVisible;
            sdk.ToggleTrackStatus();
            Assert.Equal(!visible, TrackStatus.IsVisible);
            sdk.ToggleTrackStatus();
            Assert.Equal(visible, TrackStatus.IsVisible);
        }

        [Fact]
        public void PubliclyVisibleIsSaved()
        {
            foreach (bool value in new[] { true, false })
            {
                sdk.IsPubliclyVisible = value;
                Assert.Equal(value, sdk.IsPubliclyVisible);
                // The value must reach the saved settings, not only the proxy's own property.
                Assert.Equal(value, TecClient.SettingsManager.SavedSettings.PubliclyVisible);
            }
        }

        [Fact]
        public void CalibrationShowsResultWithoutRecalibrating()
        {
            // Both flags start opposite to the expected result: DoCalibration should turn the
            // result dialog on and recalibration off.
            Calibration.Settings.ShowResultDialog = false;
            Calibration.Settings.Recalibrate = true;

            sdk.DoCalibration();

            Assert.True(Calibration.LastCalibrationSettings.ShowResultDialog);
            Assert.False(Calibration.LastCalibrationSettings.Recalibrate);
        }
    }
}
