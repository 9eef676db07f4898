/*
 * A Silverlight control asks a page JavaScript object for a data URL, reads an optional Resolution
 * query parameter from it and starts an asynchronous download, with completion handled by
 * mvc_OpenReadCompleted. The control registers itself with page script as "ActivityData", so
 * script can call ShowActivity to repeat the same parse and download with another URL. Each data
 * point holds up to four activity counts, keyed either by a DateTime or by a quarter label built
 * by QuarterDate.
 */
using System;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Browser;
using ComponentArt.Silverlight.Visualization.Charting;
using System.Collections.ObjectModel;
using System.Json;

namespace LormeVexServer.Community.Silverlight.ActivityGadgetChart
{
    public partial class MainPage : UserControl
    {
        /// <summary>
        /// CallGadgetScriptFunction evaluates this name on the browser window, and it must yield a
        /// script object or that call throws.
        /// </summary>
        public const string GadgetScriptObjectName = "lormevex.community.activityGadget";
        public const string SetDateRangeJavaScriptFunctionName = "SetActivityChartDateRanges";
        public const string GetActionUrlFunctionName = "GetActionUrl";
        public const int GraphByQurterID = 2;

        public const string ResolutionQueryStringParam = "Resolution";
        public int Resolution { get; set; }
        public string HtmlDateRangeContainerId { get; set; }
        public string DateFormatString { get; set; }

        public MainPage(string gadgetId, string htmlDateRangeContainserId, string dateFormat)
        {
            this.HtmlDateRangeContainerId = htmlDateRangeContainserId;
            // Each "$comma$" becomes a comma, so "MMM d$comma$ yyyy" becomes "MMM d, yyyy".
            this.DateFormatString = dateFormat.Replace("$comma$", ",");
            
            this.InitializeComponent();

            // Registration happens before the first download starts, so ShowActivity is already
            // callable from script.
            HtmlPage.RegisterScriptableObject("ActivityData", this);

            string actionUrl = GetActionUrl(gadgetId);

            GetData(actionUrl);
        }

        private static string CallGadgetScriptFunction(string functionName, params object[] arguments)
        {
            ScriptObject scriptObject = HtmlPage.Window.Eval(GadgetScriptObjectName) as ScriptObject;
            if (scriptObject == null)
            {
                throw new InvalidOperationException(string.Format("Can't find JavaScript object with name {0}", GadgetScriptObjectName));
            }
            // A return value that is not a string comes back as null.
            return scriptObject.Invoke(functionName, arguments) as string;
        }

        private static string GetActionUrl(string gadgetId)
        {
            return CallGadgetScriptFunction(GetActionUrlFunctionName, new[] { gadgetId });
        }

        private void GetData(string url)
        {
            int resolutionValue = 0;
            // Splitting on both separators leaves the path in element 0 and name=value pairs after
            // it, so "/x?a=1&Resolution=3" gives ["/x", "a=1", "Resolution=3"] and sets Resolution
            // to 3.
            string[] urlValues = url.Split('?', '&');
            if (urlValues.Length > 1)
            {
                for (int i = 1; i < urlValues.Length; i++)
                {
                    string[] nameValue = urlValues[i].Split('=');
                    // The name is matched ignoring case, and a pair without exactly one '=' or
                    // with a non-integer value is skipped. If nothing matches, Resolution keeps
                    // its previous value, and a later match overwrites an earlier one.
                    if ((nameValue.Length == 2) && (string.Compare(nameValue[0], ResolutionQueryStringParam, StringComparison.OrdinalIgnoreCase) == 0) && int.TryParse(nameValue[1], out resolutionValue))
                    {
                        Resolution = resolutionValue;
                    }
                }
            }

            WebClient client = new WebClient();
            client.OpenReadCompleted += new OpenReadCompletedEventHandler(mvc_OpenReadCompleted);
            // Each call creates its own WebClient and resolves the URL relative to the
            // application.
            client.OpenReadAsync(new Uri(url, UriKind.Relative));
        }

        [ScriptableMember]
        public void ShowActivity(string url)
        {
            GetData(url);
        }
    }

    public class ActivityDataPoint
    {
        public int Activity1 { get; set; }
        public int Activity2 { get; set; }
        public int Activity3 { get; set; }
        public int Activity4 { get; set; }

        /// <summary>
        /// Only the first four values are copied, extra values are ignored, and missing ones stay
        /// 0.
        /// </summary>
        public ActivityDataPoint(int[] values)
        {
            if (values.Length > 0)
            {
                Activity1 = values[0];
            }
            if (values.Length > 1)
            {
                Activity2 = values[1];
            }
            if (values.Length > 2)
            {
                Activity3 = values[2];
            }
            if (values.Length > 3)
            {
                Activity4 = values[3];
            }
        }
    }

    public class ActivityDataPointValue : ActivityDataPoint
    {
        public DateTime Date { get; set; }

        public ActivityDataPointValue(DateTime date, int[] values)
            : base(values)
        {
            Date = date;
        }
    }

    public class ActivityDataPointValueByQuarter : ActivityDataPoint
    {
        public string Date { get; set; }

        public ActivityDataPointValueByQuarter(DateTime date, int[] values, string[] dateFormatsByQuarter)
            : base(values)
        {
            Date = QuarterDate.FormatDate(date, dateFormatsByQuarter);
        }
    }

    public static class QuarterDate
    {
        public static string FormatDate(DateTime date, string[] dateFormatsByQuarter)
        {
            // Months 1–3 map to index 0 and months 10–12 to index 3, so the format array needs
            // four entries. For August, (8 - 1) / 3 = 2.
            int quarter = (date.Month - 1) / 3;
            // The pre-increment passes a 1-based quarter as {0} and the year as {1}, so August
            // 2020 passes 3 and 2020.
            return String.Format(dateFormatsByQuarter[quarter], ++quarter, date.Year);
        }
    }

    /// <summary>
    /// The element type is the base class, so points keyed by date and points keyed by quarter
    /// label fit in the same collection.
    /// </summary>
    public class DataPointValueCollection : ObservableCollection<ActivityDataPoint>
    {
        public DataPointValueCollection()
            : base()
        {
        }
    }
}
