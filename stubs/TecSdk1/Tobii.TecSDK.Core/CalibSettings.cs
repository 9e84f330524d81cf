// Stand-in for the eye-tracker client SDK version 1, which cannot be had here: calibration options.
namespace Tobii.TecSDK.Core.Calibration
{
    public class CalibSettings
    {
        public bool ShowResultDialog { get; set; }

        public bool Recalibrate { get; set; }
    }
}
