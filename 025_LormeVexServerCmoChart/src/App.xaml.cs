/*
 * Reads the page's startup parameters to pick the chart control that becomes the root visual, and
 * hands it the ID of a page element that holds its data. The constructor attaches the Startup,
 * Exit and UnhandledException handlers before InitializeComponent. Unhandled exceptions are turned
 * into a script error in the hosting page unless a debugger is attached.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace LormeVexServer.Cmo.Chart
{
    public enum ChartType
    {
        /// <summary>
        /// Startup falls back to this value when no ChartType parameter is given.
        /// </summary>
        VisitsAndPageViews = 0
    }

    /// <summary>
    /// Built as WPF, on the stand-in base that has the Silverlight Application members.
    /// </summary>
    public partial class App : SilverlightApplication
    {
        private const string ChartTypeParamName = "ChartType";
        private const string HiddenFieldIDParamName = "HiddenFieldID";

        public App()
        {
            this.Startup += this.Application_Startup;
            this.Exit += this.Application_Exit;
            this.UnhandledException += this.Application_UnhandledException;

            this.InitializeComponent();
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            ChartType chartType = ChartType.VisitsAndPageViews;
            string chartTypeParam = string.Empty;
            if (e.InitParams.TryGetValue(ChartTypeParamName, out chartTypeParam))
            {
                // Enum.Parse ignores case here and throws if the text names no member of
                // ChartType.
                chartType = (ChartType)Enum.Parse(typeof(ChartType), chartTypeParam, true);
            }

            string DataHiddenFieldID = string.Empty;
            // When the parameter is absent, TryGetValue leaves the ID null and null is still
            // passed on to the control.
            e.InitParams.TryGetValue(HiddenFieldIDParamName, out DataHiddenFieldID);

            // Any value without a case here leaves RootVisual unset.
            switch (chartType)
            {
                case ChartType.VisitsAndPageViews:
                    this.RootVisual = new VisistsAndPageViews(DataHiddenFieldID);
                    break;
            }

        }

        private void Application_Exit(object sender, EventArgs e)
        {

        }

        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            // With a debugger attached, the exception stays unhandled so the debugger can break on
            // it.
            if (!System.Diagnostics.Debugger.IsAttached)
            {
                e.Handled = true;
                // Reporting is queued on the dispatcher, so it runs after this handler has
                // returned.
                Deployment.Current.Dispatcher.BeginInvoke(delegate { ReportErrorToDOM(e); });
            }
        }

        private void ReportErrorToDOM(ApplicationUnhandledExceptionEventArgs e)
        {
            try
            {
                string errorMsg = e.ExceptionObject.Message + e.ExceptionObject.StackTrace;
                // The text must fit inside a double-quoted script string. Backslashes are doubled
                // first so the \n escapes added later are not doubled. Double quotes become single
                // quotes. "\r\n" is replaced before lone "\n" or "\r", so CRLF gives one \n and
                // not two.
                errorMsg = errorMsg.Replace("\\", "\\\\").Replace('"', '\'').Replace("\r\n", "\\n").Replace("\n", "\\n").Replace("\r", "\\n");

                // Evaluating this throw raises a script Error in the page that carries the message
                // and stack trace.
                System.Windows.Browser.HtmlPage.Window.Eval("throw new Error(\"Unhandled Error in Silverlight Application " + errorMsg + "\");");
            }
            catch (Exception)
            {
            }
        }
    }
}
