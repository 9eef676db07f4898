/*
 * Data contracts filled from the page's JSON: chart-level labels, culture name, periodicity and
 * format templates, plus a list of points with visit and page-view counts and a date. DateString
 * and DateLabel carry no DataMember, so they are not read from the JSON; the chart control fills
 * them.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LormeVexServer.Cmo.Chart
{
    /// <summary>
    /// When the JSON holds numbers, they map by declared order: Hour = 0 through Month = 3.
    /// </summary>
    public enum PeriodType
    {
        Hour,
        Day,
        Week,
        Month
    }

    [DataContract]
    public class VisitsAndPageViewsData
    {
        [DataMember]
        public List<VisitsAndPageViewsDataValue> Values { get; set; }

        [DataMember]
        public string PeriodTypeString { get; set; }

        [DataMember]
        public bool IsTooManyValues { get; set; }

        /// <summary>
        /// Passed to the CultureInfo constructor, so it must be a culture name.
        /// </summary>
        [DataMember]
        public string UserCulture { get; set; }

        [DataMember]
        public string VisitorsLabel { get; set; }

        [DataMember]
        public string PageViewsLabel { get; set; }

        [DataMember]
        public PeriodType Periodicity { get; set; }

        /// <summary>
        /// Composite format string; {0} is the date and {1} the week number.
        /// </summary>
        [DataMember]
        public string DateTemplate { get; set; }

        [DataMember]
        public string VisitorHintTemplate { get; set; }

        [DataMember]
        public string PageViewsHintTemplate { get; set; }

    }

    [DataContract]
    public class VisitsAndPageViewsDataValue
    {
        [DataMember]
        public int Visits { get; set; }

        [DataMember]
        public int PageViews { get; set; }

        [DataMember]
        public DateTime DateValue { get; set; }

        /// <summary>
        /// Filled by the control with every point's formatted date; DateLabel holds the subset
        /// actually shown on the axis.
        /// </summary>
        public string DateString { get; set; }
        public string DateLabel { get; set; }
    }
}
