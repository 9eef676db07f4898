/*
 * Starts the chart page and reports unhandled errors to the browser. The constructor subscribes
 * both handlers. Startup passes the three init params to the main page, with null for any that are
 * absent. Outside the debugger, an error is marked handled and later thrown as a JavaScript Error
 * in the host page.
 */
using System;
using System.Windows;

namespace LormeVexServer.Community.Silverlight.ActivityGadgetChart
{
    /// <summary>
    /// Starts the activity chart of a gadget from the host page's init params "gadgetId",
    /// "dateRangeContainerId" and "dateFormat". Built as WPF, on the stand-in base that has the
    /// Silverlight Application members.
    /// </summary>
    public partial class App : SilverlightApplication
    {
        public App()
        {
            this.Startup += this.Application_Startup;
            this.UnhandledException += this.Application_UnhandledException;

            InitializeComponent();
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            string gadgetId;
            string dateRangeContainerId;
            string dateFormat;
            // A missing key leaves its variable null, and MainPage receives that null.
            e.InitParams.TryGetValue("gadgetId", out gadgetId);
            e.InitParams.TryGetValue("dateRangeContainerId", out dateRangeContainerId);
            e.InitParams.TryGetValue("dateFormat", out dateFormat);

            this.RootVisual = new MainPage(gadgetId, dateRangeContainerId, dateFormat);
        }

        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            if (!System.Diagnostics.Debugger.IsAttached)
            {
                e.Handled = true;
                Deployment.Current.Dispatcher.BeginInvoke(delegate { ReportErrorToDOM(e); });
            }
        }

        private void ReportErrorToDOM(ApplicationUnhandledExceptionEventArgs e)
        {
            try
            {
                string errorMsg = e.ExceptionObject.Message + e.ExceptionObject.StackTrace;
                // Backslashes are doubled first so the ones added for line breaks aren't doubled
                // again. CRLF is replaced before lone CR or LF, so it becomes one \n. Double
                // quotes become single quotes so the message can't close the JavaScript string
                // literal.
                errorMsg = errorMsg.Replace("\\", "\\\\").Replace('"', '\'').Replace("\r\n", "\\n").Replace("\n", "\\n").Replace("\r", "\\n");

                System.Windows.Browser.HtmlPage.Window.Eval("throw new Error(\"Unhandled Error in Silverlight Application " + errorMsg + "\");");
            }
            catch (Exception)
            {
            }
        }
    }
}
