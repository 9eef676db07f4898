/*
 * Runs IECaptWCF either in a console window or as a Windows service, depending on how many
 * command-line arguments are given.
 */
using System;
using System.ServiceModel;
using System.ServiceProcess;
using log4net.Config;
using WebCaptLib.Log;

namespace IECaptSvc
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            // Two or more arguments select console mode, while zero or one runs as a service.
            if (args.Length > 1)
            {
                var host = new ServiceHost(typeof(IECaptWCF));
                try
                {
                    // log4net設定ファイルの読み込み
                    XmlConfigurator.Configure();
                    host.Open();
                    LogWriter.Debug("host opened");
                }
                catch (Exception e)
                {
                    LogWriter.Error(e);
                }

                Console.WriteLine("Service started........");
                Console.WriteLine("Press q to exit........");

                // The loop ends when Console.Read returns 113, the character code of the lowercase
                // q named in the prompt.
                while (113 != Console.Read())
                {
                }

                // If opening failed, the host is not Opened and Close is skipped.
                if (host.State == CommunicationState.Opened)
                {
                    host.Close();
                }
            }
            else
            {
                ServiceBase[] servicesToRun;
                servicesToRun = new ServiceBase[] { new IECaptService() };
                ServiceBase.Run(servicesToRun);
            }
        }
    }
}
