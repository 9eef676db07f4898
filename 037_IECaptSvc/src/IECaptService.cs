/*
 * Runs the IECaptWCF endpoint as a Windows service, opening one shared ServiceHost when the
 * service starts and closing it when it stops.
 */
using System;
using System.ServiceModel;
using System.ServiceProcess;
using log4net.Config;
using WebCaptLib.Log;

namespace IECaptSvc
{
    public partial class IECaptService : ServiceBase
    {
        /// <summary>
        /// Built together with the service object, so a later OnStart on this same instance would
        /// reuse a host that OnStop has already closed.
        /// </summary>
        private ServiceHost host = new ServiceHost(typeof(IECaptWCF));

        public IECaptService()
        {
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            try
            {
                // log4net設定ファイルの読み込み
                XmlConfigurator.Configure();
                host.Open();
                LogWriter.Debug("host opened");
            }
            catch (Exception e)
            {
                // Errors are only logged and not rethrown, so the service still reports as started
                // even when the host failed to open.
                LogWriter.Error(e);
            }
        }

        protected override void OnStop()
        {
            try
            {
                host.Close();
            }
            catch (Exception e)
            {
                LogWriter.Error(e);
            }
        }
    }
}
