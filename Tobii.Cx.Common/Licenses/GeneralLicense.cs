using System;

namespace Tobii.Cx.Common.Licenses
{
    /// <summary>
    /// Stand-in for the licence-code verification, which cannot be had here: it refuses every
    /// code, so no code can be made that passes it and a code grants nothing.
    /// </summary>
    public class GeneralLicense
    {
        private const string RefusedMessage = "Licence codes cannot be verified: the licence verification is not available.";

        public GeneralLicense(string key)
        {
            Key = key;
        }

        public string Key { get; private set; }

        public bool Validate()
        {
            return false;
        }

        public bool Validate(string serialNo)
        {
            return false;
        }

        public string GetErrorMessage()
        {
            return RefusedMessage;
        }

        public string ErrorMsg
        {
            get { return RefusedMessage; }
        }

        public LicHardwareFlags LicensedHardware
        {
            get { return LicHardwareFlags.None; }
        }

        public LicApplicationFlags LicensedApplications
        {
            get { return LicApplicationFlags.None; }
        }

        public DateTime TrialTimeEnd
        {
            get { return DateTime.MinValue; }
        }

        public DateTime IssuedDate
        {
            get { return DateTime.MinValue; }
        }

        public override string ToString()
        {
            return Key;
        }
    }
}
