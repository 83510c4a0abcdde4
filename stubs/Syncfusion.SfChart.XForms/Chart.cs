// Stand-in for Syncfusion's SfChart (a paid package, not available here): the chart, its axes,
// series, title, legend and behaviours as plain Forms objects holding what the app sets and binds.
// The chart hands its binding context down to its parts, so their bindings resolve against it.
// There is no renderer; GetStreamAsync returns an empty stream.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Syncfusion.SfChart.XForms
{
    /// <summary>
    /// When the chart's binding context changes, it passes the context on to its title, both axes
    /// and every series. Setting the title or an axis, or adding a series, passes the current
    /// context at once, so a part's bindings resolve whether it is attached before or after the
    /// context is set. Each axis passes the context on to its label style, and each series to its Y
    /// axis. The behaviours, legend and colour model are never handed the context.
    /// </summary>
    public enum ZoomMode { X }

    /// <summary>
    /// Only Shift exists here, whereas SfChart's EdgeLabelsDrawingMode also offers Center, Fit and
    /// Hide.
    /// </summary>
    public enum EdgeLabelsDrawingMode { Shift }

    public enum LegendPlacement { Right }

    public enum ChartColorPalette { Pineapple }

    public enum ChartLegendIcon { Circle }

    public class SfChart : View
    {
        ChartTitle title;
        ChartAxis primaryAxis, secondaryAxis;

        public SfChart()
        {
            Series.CollectionChanged += (s, e) => AdoptAll(e.NewItems);
        }

        public ChartTitle Title { get => title; set { title = value; Adopt(value); } }
        public ChartAxis PrimaryAxis { get => primaryAxis; set { primaryAxis = value; Adopt(value); } }
        public ChartAxis SecondaryAxis { get => secondaryAxis; set { secondaryAxis = value; Adopt(value); } }
        public ChartLegend Legend { get; set; }
        public ChartColorModel ColorModel { get; set; }
        public ObservableCollection<ChartBehavior> ChartBehaviors { get; } = new ObservableCollection<ChartBehavior>();
        public ObservableCollection<ChartSeries> Series { get; } = new ObservableCollection<ChartSeries>();

        public Task<Stream> GetStreamAsync() => Task.FromResult<Stream>(new MemoryStream());

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            Adopt(title);
            Adopt(primaryAxis);
            Adopt(secondaryAxis);
            AdoptAll(Series);
        }

        void AdoptAll(IList parts)
        {
            if (parts != null)
                foreach (BindableObject part in parts)
                    Adopt(part);
        }

        void Adopt(BindableObject part)
        {
            if (part != null)
                SetInheritedBindingContext(part, BindingContext);
        }
    }

    public class ChartTitle : BindableObject
    {
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(ChartTitle), null);

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }
    }

    public abstract class ChartBehavior : BindableObject
    {
    }

    public class ChartTooltipBehavior : ChartBehavior
    {
        public Color BackgroundColor { get; set; }
    }

    public class ChartZoomPanBehavior : ChartBehavior
    {
        public bool EnableSelectionZooming { get; set; }
        public ZoomMode ZoomMode { get; set; }
        public double MaximumZoomLevel { get; set; }
    }

    public class ChartLabelStyle : BindableObject
    {
        public static readonly BindableProperty LabelFormatProperty =
            BindableProperty.Create(nameof(LabelFormat), typeof(string), typeof(ChartLabelStyle), null);

        public string LabelFormat
        {
            get => (string)GetValue(LabelFormatProperty);
            set => SetValue(LabelFormatProperty, value);
        }
    }

    public class ChartAxisLabelStyle : ChartLabelStyle
    {
    }

    public class ChartLineStyle
    {
        public double StrokeWidth { get; set; } = 1;
        public Color StrokeColor { get; set; } = Color.Default;
    }

    public abstract class ChartAxis : BindableObject
    {
        public static readonly BindableProperty IsVisibleProperty =
            BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(ChartAxis), true);

        ChartAxisLabelStyle labelStyle;

        public bool IsVisible
        {
            get => (bool)GetValue(IsVisibleProperty);
            set => SetValue(IsVisibleProperty, value);
        }

        public ChartAxisLabelStyle LabelStyle
        {
            get => labelStyle;
            set
            {
                labelStyle = value;
                if (value != null)
                    SetInheritedBindingContext(value, BindingContext);
            }
        }

        public ChartLineStyle AxisLineStyle { get; set; }
        public bool ShowMajorGridLines { get; set; } = true;
        public bool OpposedPosition { get; set; }
        public EdgeLabelsDrawingMode EdgeLabelsDrawingMode { get; set; }
        public double ZoomFactor { get; set; } = 1;
        public double ZoomPosition { get; set; }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (labelStyle != null)
                SetInheritedBindingContext(labelStyle, BindingContext);
        }
    }

    public class DateTimeAxis : ChartAxis
    {
    }

    public class NumericalAxis : ChartAxis
    {
        public double Interval { get; set; }
    }

    public class ChartLegend
    {
        public LegendPlacement DockPosition { get; set; }
        public bool ToggleSeriesVisibility { get; set; }
        public double IconWidth { get; set; }
        public double IconHeight { get; set; }
    }

    public class ChartColorModel
    {
        public ChartColorPalette Palette { get; set; }
    }

    public abstract class ChartSeries : BindableObject
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ChartSeries), null);

        public static readonly BindableProperty ColorProperty =
            BindableProperty.Create(nameof(Color), typeof(Color), typeof(ChartSeries), Color.Default);

        public static readonly BindableProperty IsVisibleProperty =
            BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(ChartSeries), true);

        public static readonly BindableProperty IsVisibleOnLegendProperty =
            BindableProperty.Create(nameof(IsVisibleOnLegend), typeof(bool), typeof(ChartSeries), true);

        ChartAxis yAxis;

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public Color Color
        {
            get => (Color)GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }

        public bool IsVisible
        {
            get => (bool)GetValue(IsVisibleProperty);
            set => SetValue(IsVisibleProperty, value);
        }

        public bool IsVisibleOnLegend
        {
            get => (bool)GetValue(IsVisibleOnLegendProperty);
            set => SetValue(IsVisibleOnLegendProperty, value);
        }

        public string XBindingPath { get; set; }
        public string YBindingPath { get; set; }
        public string Label { get; set; }
        public ChartLegendIcon LegendIcon { get; set; }
        public bool EnableTooltip { get; set; }
        public DataTemplate TooltipTemplate { get; set; }
        public ChartColorModel ColorModel { get; set; }

        public ChartAxis YAxis
        {
            get => yAxis;
            set
            {
                yAxis = value;
                if (value != null)
                    SetInheritedBindingContext(value, BindingContext);
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (yAxis != null)
                SetInheritedBindingContext(yAxis, BindingContext);
        }
    }

    public class FastLineSeries : ChartSeries
    {
        public double StrokeWidth { get; set; } = 1;
    }
}
