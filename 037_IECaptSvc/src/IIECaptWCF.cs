using System.ServiceModel;

namespace IECaptSvc
{
    /// <summary>
    /// The capture service: renders a page into an image file on the machine running the service.
    /// </summary>
    [ServiceContract]
    public interface IIECaptWCF
    {
        /// <summary>
        /// Captures url as a width by height PNG written to fileName. Returns false, and logs the
        /// error, when the page can't be captured.
        /// </summary>
        [OperationContract]
        bool Capture(string url, string fileName, int width, int height);
    }
}
