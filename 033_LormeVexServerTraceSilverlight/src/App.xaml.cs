/*
 * Starts the trace client: at startup it reads the host page's init parameters, turns them into
 * service URIs, flags and numeric settings, and builds a StartPage from them as the root visual.
 * The two service addresses are required, and startup throws if either is missing; every other
 * parameter falls back to a default. On exit the same StartPage is asked to save its settings.
 * Unhandled exceptions outside a debugger are marked handled and passed to the browser as a script
 * error.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Browser;
using System.Windows.Threading;

namespace LormeVexServer.Trace.Silverlight
{
    /// <summary>
    /// Built as WPF, on the stand-in base that has the Silverlight Application members.
    /// </summary>
    public partial class App : SilverlightApplication
    {
        /// <summary>
        /// Set from the clientId init parameter at startup; it stays null when that parameter is
        /// absent.
        /// </summary>
        public static string ClientId;

        /// <summary>
        /// These defaults live in public static fields so they can be read without an App instance;
        /// Startup overwrites them when the matching init parameters are present.
        /// </summary>
        public static int PreloadDepth = 3;
        public static double MoveToHistoryAfter = 2;
        public static double RemoveFromHistoryAfter = 5;

        public App()
        {
            this.Startup += this.Application_Startup;
            this.Exit += this.Application_Exit;
            this.UnhandledException += this.Application_UnhandledException;

            InitializeComponent();
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            Uri visitorServiceUri = null;
            string visitorService = string.Empty;

            if (e.InitParams.TryGetValue("visitorservice", out visitorService))
            {
                // A value starting with / or ~ becomes a relative URI, such as
                // /Services/Visitor.svc; anything else goes to the absolute Uri constructor, which
                // throws UriFormatException if the text is not a full address.
                if (visitorService.StartsWith("/") || visitorService.StartsWith("~"))
                {
                    visitorServiceUri = new Uri(visitorService, UriKind.Relative);
                }
                else
                {
                    visitorServiceUri = new Uri(visitorService);
                }
            }
            else
            {
                // Without this address no StartPage is built, so startup stops here.
                throw new ArgumentNullException("visitorservice", "Missing initParam: visitorservice");
            }

            Uri traceServiceUri = null;
            string traceService = string.Empty;
            if (e.InitParams.TryGetValue("traceservice", out traceService))
            {
                if (traceService.StartsWith("/") || traceService.StartsWith("~"))
                {
                    traceServiceUri = new Uri(traceService, UriKind.Relative);
                }
                else
                {
                    traceServiceUri = new Uri(traceService);
                }
            }
            else
            {
                throw new ArgumentNullException("traceservice", "Missing initParam: traceservice");
            }

            string rememberLayout = string.Empty;
            bool rememberLayoutValue = false;
            if (e.InitParams.TryGetValue("rememberlayout", out rememberLayout))
            {
                // bool.TryParse accepts only true or false, ignoring case; any other text leaves
                // rememberLayoutValue false.
                bool.TryParse(rememberLayout, out rememberLayoutValue);
            }

            string rootNodeId = null;
            e.InitParams.TryGetValue("rootNodeId", out rootNodeId);

            string preloadDepth = string.Empty;
            if (e.InitParams.TryGetValue("preloadDepth", out preloadDepth))
            {
                // A failed parse sets PreloadDepth to 0, not back to 3, because TryParse always
                // writes its out argument.
                int.TryParse(preloadDepth, out PreloadDepth);
            }

            string pollTimeout = string.Empty;
            int pollTimeoutTime = 0;
            if (e.InitParams.TryGetValue("pollTimeout", out pollTimeout))
            {
                // The timeout stays 0 when the parameter is absent or not an integer.
                int.TryParse(pollTimeout, out pollTimeoutTime);
            }

            string isStatisticsControlsVisible = string.Empty;
            bool isStatisticsControlsVisiblevalue = true;
            if (e.InitParams.TryGetValue("isStatisticsControlsVisible", out isStatisticsControlsVisible))
            {
                // A failed parse writes false over the default true, so only a missing parameter
                // or the text true keeps the statistics controls visible.
                bool.TryParse(isStatisticsControlsVisible, out isStatisticsControlsVisiblevalue);
            }

            string isVisitorsListExpanded = string.Empty;
            bool isVisitorListExpandedValue = false;
            if (e.InitParams.TryGetValue("isVisitorListExpanded", out isVisitorsListExpanded))
            {
                bool.TryParse(isVisitorsListExpanded, out isVisitorListExpandedValue);
            }

            string moveToHistoryAfter = string.Empty;
            if (e.InitParams.TryGetValue("moveToHistoryAfter", out moveToHistoryAfter))
            {
                // The value is written with a dot; swapping the dot for the current culture's
                // separator lets TryParse read it. For example, 2.5 becomes 2,5 under a culture
                // that uses a comma and still parses to 2.5. A failed parse writes 0 into the
                // static field.
                moveToHistoryAfter = moveToHistoryAfter.Replace(".", System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
                double.TryParse(moveToHistoryAfter, out MoveToHistoryAfter);
            }
            // The same local string is reused to hold the second history setting.
            if (e.InitParams.TryGetValue("removeFromHistoryAfter", out moveToHistoryAfter))
            {
                moveToHistoryAfter = moveToHistoryAfter.Replace(".", System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
                double.TryParse(moveToHistoryAfter, out RemoveFromHistoryAfter);
            }

            e.InitParams.TryGetValue("clientId", out ClientId);

            string languageId;
            // An empty languageId is turned into null; a missing one is already null, since
            // TryGetValue sets the out string to its default.
            if (e.InitParams.TryGetValue("languageId", out languageId) && string.IsNullOrEmpty(languageId))
            {
                languageId = null;
            }

            this.RootVisual = new StartPage(traceServiceUri, visitorServiceUri, rootNodeId, languageId, rememberLayoutValue, pollTimeoutTime, isStatisticsControlsVisiblevalue, isVisitorListExpandedValue);
        }

        private void Application_Exit(object sender, EventArgs e)
        {
            // If Startup threw before assigning RootVisual, the cast yields null and nothing is
            // saved.
            StartPage startPage = this.RootVisual as StartPage;
            if (startPage != null)
            {
                startPage.SaveSettings();
            }
        }

        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            // If the app is running outside of the debugger then report the exception using
            // the browser's exception mechanism. On IE this will display it a yellow alert 
            // icon in the status bar and Firefox will display a script error.
            if (!Debugger.IsAttached)
            {

                // NOTE: This will allow the application to continue running after an exception has been thrown
                // but not handled. 
                e.Handled = true;
                // The report is queued on the dispatcher instead of running inside the handler, so
                // it happens after the handler has returned.
                Deployment.Current.Dispatcher.BeginInvoke(delegate { ReportErrorToDOM(e); });
            }
        }
        private void ReportErrorToDOM(ApplicationUnhandledExceptionEventArgs e)
        {
            // Any failure while building or sending the report is discarded, so reporting an error
            // does not raise another one.
            try
            {
                string errorMsg = e.ExceptionObject.Message + e.ExceptionObject.StackTrace;
                // Backslashes are doubled first so that the backslashes added later for newlines
                // are not doubled again. Double quotes become single quotes so they cannot end the
                // script string. CRLF is replaced before lone CR or LF so the pair becomes a
                // single \n.
                errorMsg = errorMsg.Replace("\\", "\\\\").Replace('"', '\'').Replace("\r\n", @"\n").Replace("\n", @"\n").Replace("\r", @"\n");

                // Eval runs a throw in page script, which surfaces the message as a browser script
                // error.
                System.Windows.Browser.HtmlPage.Window.Eval("throw new Error(\"Unhandled Error in Silverlight Application " + errorMsg + "\");");
            }
            catch (Exception)
            {
            }
        }
    }
}
