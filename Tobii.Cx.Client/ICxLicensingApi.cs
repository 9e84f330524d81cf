/*
 * Declares the licensing operations a client calls on the service over WCF: whether a hardware
 * device is enabled, the trial state and the time left, the license list, and adding a license
 * code, with license changes sent back through the callback contract.
 */
using System.Collections.Generic;
using System.ServiceModel;
using Tobii.Cx.Common.Licenses;

namespace Tobii.Cx.Client
{
    /// <summary>
    /// The client's copy of the service's licensing contract, with the operations the client calls.
    /// </summary>
    [ServiceContract(Namespace = "Tobii.Cx.Service", Name = "ICxLicensingApi", CallbackContract = typeof(ICxLicensingCallBack))]
    public interface ICxLicensingApi
    {
        [OperationContract]
        bool DeviceEnabled(LicHardwareFlags which);
        [OperationContract]
        bool IsTrying();
        [OperationContract]
        int TrialTimeLeft();
        [OperationContract]
        List<LicenseListData> GetLicenseData();
        [OperationContract]
        bool AddLicense(string license);
        [OperationContract]
        void Subscribe();
        [OperationContract]
        void UnSubscribe();
    }

    /// <summary>
    /// Its one operation is one-way, so the service sends without waiting for the client, and the
    /// client can return nothing.
    /// </summary>
    public interface ICxLicensingCallBack
    {
        [OperationContract(IsOneWay = true)]
        void LicenseChanged(LicenseEventArgs eventToTransmitt);
    }
}
