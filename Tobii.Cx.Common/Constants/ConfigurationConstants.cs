namespace Tobii.Cx.Common.Constants
{
    public static class ConfigurationConstants
    {
        /// <summary>The external power modes of the board.</summary>
        public enum ExternalPowerMode : short
        {
            Off = 0,
            On = 1,
            Auto = 2
        }
    }
}
