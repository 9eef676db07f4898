/*
 * Implements the capture contract. Each call renders with a new WebCapture and logs success at
 * debug level; any exception is logged as an error and becomes a false result.
 */
using System;
using WebCaptLib;
using WebCaptLib.Log;

namespace IECaptSvc
{
    /// <summary>
    /// Hands each request to the capture component.
    /// </summary>
    public class IECaptWCF : IIECaptWCF
    {
        public bool Capture(string url, string fileName, int width, int height)
        {
            try
            {
                new WebCapture().Capture(url, fileName, width, height);
                LogWriter.Debug("captured " + url + " to " + fileName);
                return true;
            }
            catch (Exception e)
            {
                LogWriter.Error(e);
                return false;
            }
        }
    }
}
