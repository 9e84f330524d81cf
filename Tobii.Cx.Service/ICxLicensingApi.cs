/*
 * Declares the WCF duplex contract for licensing: clients ask which application and hardware flags
 * are enabled, read and start the trial, list installed licenses, add a license string and request
 * a refresh. License changes come back through ICxLicensingCallBack over the same duplex channel.
 */
namespace Tobii.Cx.Service
{
    using System.Collections.Generic;
    using System.ServiceModel;
    using Tobii.Cx.Common.Licenses;

    [ServiceContract(Namespace = "Tobii.Cx.Service", CallbackContract = typeof(ICxLicensingCallBack))]
    public interface ICxLicensingApi
    {
        [OperationContract]
        bool ApplicationEnabled(LicApplicationFlags which);
        [OperationContract]
        bool DeviceEnabled(LicHardwareFlags which);
        [OperationContract]
        LicApplicationFlags EnabledApplications();
        [OperationContract]
        LicHardwareFlags EnabledDevices();
        [OperationContract]
        bool HasTried();
        [OperationContract]
        bool IsTrying();
        [OperationContract]
        int TrialTimeLeft();
        [OperationContract]
        bool StartTrial();

        [OperationContract]
        List<LicenseListData> GetLicenseData();

        [OperationContract]
        bool AddLicense(string license);

        [OperationContract]
        void Refresh();
        
        [OperationContract]
        void Subscribe();

        [OperationContract]
        void UnSubscribe();
    }

    internal interface ICxLicensingCallBack
    {
        /// <summary>
        /// One-way, so the service does not wait for a reply, and the operation cannot return a
        /// value or report a failure on the client side.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void LicenseChanged(LicenseEventArgs eventToTransmitt);
    }
}
