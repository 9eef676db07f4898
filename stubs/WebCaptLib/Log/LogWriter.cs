// Stand-in for WebCaptLib's log writer: hands each entry to log4net (logger "WebCaptLib"), so the
// host's log4net configuration decides where it goes.

using System;
using log4net;

namespace WebCaptLib.Log
{
    public static class LogWriter
    {
        private static readonly ILog log = LogManager.GetLogger("WebCaptLib");

        public static void Debug(string message)
        {
            log.Debug(message);
        }

        public static void Error(Exception e)
        {
            log.Error(e.Message, e);
        }
    }
}
