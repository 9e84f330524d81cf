using System;

namespace Tobii.Cx.Common
{
    /// <summary>Audio output routing; the value is the board's: one bit per speaker.</summary>
    public enum AudioChannel
    {
        Mute = 0,
        Left = 1,
        Right = 2,
        Stereo = 3
    }

    /// <summary>Backlight level; <c>_0</c> to <c>_9</c> name the same ten values.</summary>
    public enum LcdBacklightLevel
    {
        Level0 = 0,
        Level1,
        Level2,
        Level3,
        Level4,
        Level5,
        Level6,
        Level7,
        Level8,
        VBacklight,
        _0 = Level0,
        _1 = Level1,
        _2 = Level2,
        _3 = Level3,
        _4 = Level4,
        _5 = Level5,
        _6 = Level6,
        _7 = Level7,
        _8 = Level8,
        _9 = VBacklight
    }

    /// <summary>The parameters of one backlight level, sent to the board in the order Level, A, B, M.</summary>
    [Serializable]
    public struct LcdBacklightLevelParameters
    {
        public LcdBacklightLevel Level;
        public int A;
        public int B;
        public int M;
    }

    /// <summary>The LCD mode, the value of the board's LCP command: the panel off or on.</summary>
    public enum LcdMode
    {
        Off = 0,
        On = 1
    }

    /// <summary>
    /// The fan mode, the value of the board's FAN command: run by the board's fan control
    /// temperatures and slope, or always on.
    /// </summary>
    public enum FanMode
    {
        Automatic = 0,
        On = 1
    }

    /// <summary>Which hardware switch powers the unit up or down.</summary>
    [Flags]
    public enum PowerSwitchRouting
    {
        None = 0,
        PowerUpOnSwitch1 = 1,
        PowerUpOnSwitch2 = 2,
        PowerDownOnSwitch1 = 4,
        PowerDownOnSwitch2 = 8
    }

    public enum ThermalManagementMode
    {
        Portable = 0,
        Mounted = 1
    }

    [Flags]
    public enum RgbLedId
    {
        Led1 = 1,
        Led2 = 2
    }

    /// <summary>Colour and intensity of an RGB LED.</summary>
    [Serializable]
    public struct RgbLedState
    {
        public int R;
        public int G;
        public int B;
        public int I;
    }

    /// <summary>The hardware modules of the unit; the bits are those of the licensed hardware.</summary>
    [Flags]
    public enum HwModules
    {
        None = 0,
        WLan = 1,
        Gsm = 2,
        Gps = 4,
        Bluetooth = 8,
        EyeTracking = 16
    }

    public enum InfoSeverity
    {
        Info,
        Warn,
        Error
    }
}
