using System;
using System.Runtime.Serialization;

namespace Tobii.Cx.Common.Licenses
{
    /// <summary>Licensed hardware: one bit a device, each with all the names the parts give it.</summary>
    [Flags]
    public enum LicHardwareFlags
    {
        None = 0,
        WLan = 1,
        Wlan = WLan,
        WLanRF = WLan,
        lic_BVT01 = WLan,
        Gsm = 2,
        GSM = Gsm,
        lic_HYB01 = Gsm,
        Gps = 4,
        GPS = Gps,
        Bluetooth = 8,
        BTooth = Bluetooth,
        lic_BLU = Bluetooth,
        EyeTracking = 16,
        Tira = EyeTracking,
        lic_TIR = EyeTracking,
        FloatingLicence = 32
    }

    /// <summary>Licensed applications; the parts name none.</summary>
    [Flags]
    public enum LicApplicationFlags
    {
        None = 0
    }

    public enum LicensingEvent
    {
        event_LicenseChanged
    }

    /// <summary>One licence as the service lists it to its clients.</summary>
    [DataContract]
    public class LicenseListData
    {
        [DataMember]
        public string licenseCode;

        [DataMember]
        public LicHardwareFlags licensedHardware;

        [DataMember]
        public LicApplicationFlags licensedApplications;
    }

    [DataContract]
    public class LicenseEventArgs : EventArgs
    {
        [DataMember]
        public LicensingEvent licEvent;
    }
}
