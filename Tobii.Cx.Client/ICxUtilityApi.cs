using System;
using System.ServiceModel;

namespace Tobii.Cx.Client
{
    /// <summary>
    /// The client's copy of the service's utility contract, whose namespace differs from the other
    /// two, with the operations the client calls.
    /// </summary>
    [ServiceContract(Namespace = "http://tempuri.org/", Name = "ICxUtilityApi", CallbackContract = typeof(ICxUtilityCallBack))]
    public interface ICxUtilityApi
    {
        [OperationContract]
        void AddSessionStayAliveApplication(string applicationName, string executablePath);
    }

    public interface ICxUtilityCallBack
    {
        [OperationContract(IsOneWay = true)]
        void SessionStayAliveApplicationChanged(EventArgs eventToTransmitt);
    }
}
