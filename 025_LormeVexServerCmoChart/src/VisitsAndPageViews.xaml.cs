/*
 * Draws a line chart of visits and page views from JSON stored in the value attribute of a page
 * element. The constructor deserializes the data, shifts dates to local time, sets the thread
 * culture, series labels and Y-axis range, then subscribes to SizeChanged. Each resize rebuilds
 * the date labels and rebinds the data source, because label density depends on width. When the
 * chart builds its data structure, each point gets hint text in its Tag, matched to Values by
 * index.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Browser;
using System.IO;
using System.Text;
using System.Threading;
using System.Globalization;
using System.Runtime.Serialization.Json;

namespace LormeVexServer.Cmo.Chart
{
    public partial class VisistsAndPageViews : UserControl
    {
        private VisitsAndPageViewsData ChartData { get; set; }

        public VisistsAndPageViews(string chartDataHiddenFieldID)
        {

            InitializeComponent();

            ChartData = GetVisitsAndPageViewsData(chartDataHiddenFieldID);
            // If the element is missing, ChartData stays null and SizeChanged is never subscribed,
            // so no data is ever bound.
            if (ChartData == null)
                return;

            SetupChartParams();

            this.SizeChanged += VisistsAndPageViews_SizeChanged;
        }

        private void VisistsAndPageViews_SizeChanged(object sender, RoutedEventArgs e)
        {
            SetupChartData();
        }

        private void LineChart_DataStructureCreated(object sender, EventArgs e)
        {

            // Points are matched to ChartData.Values by index, so series order must match the
            // order of Values.
            SetSeriesTagProperty(this.LineChart.DataSeries["PageViewsSeries"] as ComponentArt.Silverlight.Visualization.Charting.Series, ChartData.PageViewsHintTemplate);
            SetSeriesTagProperty(this.LineChart.DataSeries["VisitorsSeries"] as ComponentArt.Silverlight.Visualization.Charting.Series, ChartData.VisitorHintTemplate);
        }

        private void SetupChartParams()
        {
            // The culture set here affects every later String.Format of templates, FirstDayOfWeek
            // and GetWeekOfYear.
            Thread.CurrentThread.CurrentCulture = new CultureInfo(ChartData.UserCulture);

            LineChart.DataSeries["PageViewsSeries"].Label = ChartData.PageViewsLabel;
            LineChart.DataSeries["VisitorsSeries"].Label = ChartData.VisitorsLabel;

            SetAxisMaxMinValues();
        }

        private void SetupChartData()
        {
            CreateDateLabels();
            LineChart.DataSource = ChartData.Values;
        }

        private VisitsAndPageViewsData GetVisitsAndPageViewsData(string chartDataHiddenFieldID)
        {
            HtmlElement el = HtmlPage.Document.GetElementById(chartDataHiddenFieldID);
            if (el == null)
                return null;

            string json = el.GetAttribute("value");

            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(VisitsAndPageViewsData));
            // The string is encoded as UTF-16 bytes for the serializer to read.
            MemoryStream ms = new MemoryStream(Encoding.Unicode.GetBytes(json));
			VisitsAndPageViewsData visitsAndPageViewsData = (VisitsAndPageViewsData)serializer.ReadObject(ms);
			
			// ToLocalTime treats Utc and Unspecified values as UTC and leaves Local ones
			// unchanged, so labels show the local clock.
			visitsAndPageViewsData.Values.ForEach(value => value.DateValue = value.DateValue.ToLocalTime());
	
			return visitsAndPageViewsData;
        }

        private void CreateDateLabels()
        {
            // DateTemplate receives {0} = date and {1} = week number.
            ChartData.Values.ForEach(v => v.DateString = String.Format(ChartData.DateTemplate, v.DateValue, GetWeekOfYear(v.DateValue)));

            // About one label fits per 80 pixels; a width of 500 allows 6. A width of 0, before
            // layout, falls back to 12.
            int numberOfLabels = (int)(LineChart.ActualWidth / 80);
            numberOfLabels = (numberOfLabels == 0) ? 12 : numberOfLabels;

            if (ChartData.Values.Count <= numberOfLabels)
            {
                ChartData.Values.ForEach(v => v.DateLabel = v.DateString);
                return;
            }

            // When there are too many points, a subset is chosen by periodicity: hours 0, 6, 12
            // and 18, the culture's first day of each week, week numbers divisible by 5, or
            // January, April, July and October.
            Func<VisitsAndPageViewsDataValue, bool> selectLabelDelegate;
            switch (ChartData.Periodicity)
            {
                case PeriodType.Hour:
                    selectLabelDelegate = value => value.DateValue.Hour % 6 == 0;
                    break;
                case PeriodType.Day:
                    selectLabelDelegate = value => value.DateValue.DayOfWeek == CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
                    break;
                case PeriodType.Week:
                    selectLabelDelegate = value => GetWeekOfYear(value.DateValue) % 5 == 0;
                    break;
                case PeriodType.Month:
                    selectLabelDelegate = value => (value.DateValue.Month - 1) % 3 == 0;
                    break;
                default:
                    throw new ArgumentException("Unknown period type");
            }

            ChartData.Values.Where(selectLabelDelegate).ToList().ForEach(v => v.DateLabel = v.DateString);

            // The last point is always labeled. The first is labeled too, except in hourly series,
            // where it stays blank.
            ChartData.Values.First().DateLabel = (ChartData.Periodicity == PeriodType.Hour) ? string.Empty : ChartData.Values.First().DateString;
            ChartData.Values.Last().DateLabel = ChartData.Values.Last().DateString;

            // Unlabeled points get i spaces, so blanks differ in length; index 0 still gets an
            // empty string and index 3 gets three spaces.
            for (int i = 0; i < ChartData.Values.Count; i++)
            {
                if (string.IsNullOrEmpty(ChartData.Values[i].DateLabel))
                {
                    ChartData.Values[i].DateLabel = new string(' ', i);
                }
            }
        }

        private void SetAxisMaxMinValues()
        {
            this.LineChart.YAxis.MinValue = 0;
            // Only PageViews sets the top, with 20% headroom: a maximum of 500 gives 600.
            double maxValue = (ChartData.Values.Count == 0) ? 0 : ChartData.Values.Max(v => v.PageViews) * 1.2;

            // An empty or all-zero series gets a fixed top of 11.
            this.LineChart.YAxis.MaxValue = (maxValue == 0) ? 11 : maxValue;
        }

        private void SetSeriesTagProperty(ComponentArt.Silverlight.Visualization.Charting.Series series, string hintTemplate)
        {
            // ChartData.Values is indexed by point position, so it needs at least as many entries
            // as the series has points.
            for (int i = 0; i < series.DataPoints.Count; i++)
            {
                ComponentArt.Silverlight.Visualization.Charting.DataPoint point = series.DataPoints[i];
                // Hint templates receive {0} = Y value, {1} = date and {2} = week number.
                point.Tag = string.Format(hintTemplate, point.Y, ChartData.Values[i].DateValue, GetWeekOfYear(ChartData.Values[i].DateValue));
            }
        }

        /// <summary>
        /// Uses the calendar, week rule and first day of the current culture, so results follow the
        /// culture set in SetupChartParams.
        /// </summary>
        private static int GetWeekOfYear(DateTime date)
        {
            CultureInfo ci = CultureInfo.CurrentCulture;
            return ci.Calendar.GetWeekOfYear(date, ci.DateTimeFormat.CalendarWeekRule, ci.DateTimeFormat.FirstDayOfWeek);
        }

    }
}
