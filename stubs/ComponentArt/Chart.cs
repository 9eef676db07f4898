// Stand-in for the third-party Silverlight chart control (ComponentArt): a chart holding named
// series, a data source, a Y axis and a legend, with only the members the charts of 007 and 025
// use. It draws nothing: setting DataSource fills each series' points from the items (the item
// property named by the series' YPath gives Y) and raises DataStructureCreated.

using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace ComponentArt.Silverlight.Visualization.Charting
{
    [ContentProperty("DataSeries")]
    public class Chart : Control
    {
        private SeriesCollection dataSeries = new SeriesCollection();
        private Axis yAxis = new Axis();
        private IEnumerable dataSource;

        public event EventHandler DataStructureCreated;

        public SeriesCollection DataSeries
        {
            get { return dataSeries; }
        }

        public Axis YAxis
        {
            get { return yAxis; }
        }

        public string XPath { get; set; }

        public IEnumerable DataSource
        {
            get { return dataSource; }
            set
            {
                dataSource = value;
                foreach (Series series in dataSeries)
                {
                    series.DataPoints.Clear();
                    if (value == null || string.IsNullOrEmpty(series.YPath))
                    {
                        continue;
                    }
                    foreach (object item in value)
                    {
                        object y = item.GetType().GetProperty(series.YPath).GetValue(item, null);
                        series.DataPoints.Add(new DataPoint { Y = Convert.ToDouble(y) });
                    }
                }
                if (DataStructureCreated != null)
                {
                    DataStructureCreated(this, EventArgs.Empty);
                }
            }
        }
    }

    public class SeriesCollection : Collection<Series>
    {
        public Series this[string name]
        {
            get { return this.FirstOrDefault(s => s.Name == name); }
        }
    }

    public class Series : FrameworkElement
    {
        private Collection<DataPoint> dataPoints = new Collection<DataPoint>();

        public string Label { get; set; }

        public string YPath { get; set; }

        public Collection<DataPoint> DataPoints
        {
            get { return dataPoints; }
        }
    }

    public class LineSeries : Series
    {
    }

    public class DataPoint
    {
        public double Y { get; set; }

        public object Tag { get; set; }
    }

    public class Axis
    {
        public double MinValue { get; set; }

        public double MaxValue { get; set; }
    }

    public class Legend : Control
    {
    }
}
