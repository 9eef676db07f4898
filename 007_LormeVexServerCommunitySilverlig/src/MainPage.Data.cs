/*
 * Turns the activity action's JSON into chart points and sends the host page the span of their
 * dates. Series labels come from the activity names. Each point becomes a quarter or plain data
 * point depending on Resolution.
 */
using System;
using System.IO;
using System.Json;
using System.Linq;
using System.Net;
using System.Windows;
using ComponentArt.Silverlight.Visualization.Charting;

namespace LormeVexServer.Community.Silverlight.ActivityGadgetChart
{
    public partial class MainPage
    {
        /// <summary>
        /// Fills the chart from the action's JSON:
        /// {"Activities": [up to 4 names], "QuarterFormats": [4 formats, {0} quarter, {1} year],
        ///  "Points": [{"Date": "2010-03-31", "Values": [up to 4 counts]}, ...]}.
        /// Points are by quarter when Resolution is GraphByQurterID. With no points the no-data
        /// panel shows; otherwise the page is told the date range of the points.
        /// </summary>
        private void mvc_OpenReadCompleted(object sender, OpenReadCompletedEventArgs e)
        {
            // On a failed download only the no-data panel is shown, and the series and data source
            // keep their earlier values.
            if (e.Error != null)
            {
                NoDataPanel.Visibility = Visibility.Visible;
                return;
            }

            JsonObject data;
            using (Stream stream = e.Result)
            {
                data = (JsonObject)JsonValue.Load(stream);
            }

            JsonArray activities = (JsonArray)data["Activities"];
            Series[] series = new Series[] { Series1, Series2, Series3, Series4 };
            // There are always four series. With two activity names, series 3 and 4 are collapsed
            // and unlabelled.
            for (int i = 0; i < series.Length; i++)
            {
                series[i].Label = i < activities.Count ? (string)activities[i] : null;
                series[i].Visibility = i < activities.Count ? Visibility.Visible : Visibility.Collapsed;
            }

            // Without QuarterFormats, null is passed as the formats of every quarter point.
            string[] quarterFormats = data.ContainsKey("QuarterFormats") ? ((JsonArray)data["QuarterFormats"]).Select(f => (string)f).ToArray() : null;
            DataPointValueCollection values = new DataPointValueCollection();
            // Starting at the opposite extremes lets the first point set both bounds, so the
            // points need not arrive in date order.
            DateTime first = DateTime.MaxValue;
            DateTime last = DateTime.MinValue;
            foreach (JsonObject point in (JsonArray)data["Points"])
            {
                DateTime date = DateTime.Parse((string)point["Date"]);
                int[] counts = ((JsonArray)point["Values"]).Select(v => (int)v).ToArray();
                if (Resolution == GraphByQurterID)
                {
                    values.Add(new ActivityDataPointValueByQuarter(date, counts, quarterFormats));
                }
                else
                {
                    values.Add(new ActivityDataPointValue(date, counts));
                }
                first = date < first ? date : first;
                last = date > last ? date : last;
            }

            // With zero points the chart gets an empty collection and the date range call is
            // skipped, so first and last are never formatted at their extremes.
            NoDataPanel.Visibility = values.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
            Chart1.DataSource = values;
            if (values.Count > 0)
            {
                // For points dated 2010-12-31 and 2010-03-31, in either order, first is 2010-03-31
                // and last is 2010-12-31, each formatted with DateFormatString.
                CallGadgetScriptFunction(SetDateRangeJavaScriptFunctionName, HtmlDateRangeContainerId, first.ToString(DateFormatString), last.ToString(DateFormatString));
            }
        }
    }
}
