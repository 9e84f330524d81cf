/*
 * Declares an internal WCF duplex contract that reports the server version and registers an
 * application by name and executable path, with changes sent back one-way through
 * ICxUtilityCallBack as plain EventArgs.
 */
namespace Tobii.Cx.Service
{
    using System;
    using System.ServiceModel;

    [ServiceContract(Namespace = "http://tempuri.org/", CallbackContract = typeof(ICxUtilityCallBack))]
    interface ICxUtilityApi
    {
        [OperationContract]
        string ServerVersion();
        [OperationContract]
        void AddSessionStayAliveApplication(string applicationName, string executablePath);        
        [OperationContract]
        void Subscribe();
        [OperationContract]
        void UnSubscribe();
    }
    interface ICxUtilityCallBack
    {
        [OperationContract(IsOneWay = true)]
        void SessionStayAliveApplicationChanged(EventArgs eventToTransmitt);
    }
}
