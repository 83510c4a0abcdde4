/*
 * Builds a chart page entirely in code: a rounded header with back and share buttons, a Syncfusion
 * chart plotting ambient, probe and humidity lines over time, and a busy spinner. Commands, the
 * chart title and the spinner bind against the page's BindingContext. The chart rebinds its own
 * context to that context's ChartVM property, so series data, visibility flags and the temperature
 * label format come from there. Each series shows its tooltip through a DataTemplate whose
 * LoadTemplate delegate points at a small loader class. The constructor must run
 * InitializeComponent, then SetContent, then register the chart's name, because the chart exists
 * only after SetContent.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Syncfusion.SfChart.XForms;
using go_nfc_bt.Extension;
using Cargo.MELMENO.Setting;
using Cargo.MELMENO.Model;
using System;
using System.Timers;
using go_nfc_bt.ViewModels;
using Syncfusion.Licensing;
using go_nfc_bt.Resx;

using Res = go_nfc_bt.Resx.Resources;

namespace go_nfc_bt.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GraphView : ContentPage
    {
        #region Declaration Scope

        /// <summary>
        /// Holds the anonymous placeholder object that SetPageProperties builds and assigns as the
        /// page's BindingContext.
        /// </summary>
        private object bindingContext;
        /// <summary>
        /// Read once when the page is constructed; a units setting changed later is not reflected
        /// on this page.
        /// </summary>
        private string tempUnits = SettingsPreference.IsCelsius ? "Celsius" : "Fahrenheit";

        #endregion Declaration Scope

        #region Constructor scope

        /// <summary>
        /// InitializeComponent comes first so the XAML page resources exist before any loader reads
        /// root.Resources.
        /// </summary>
        public GraphView()
        {
            InitializeComponent();
            // Assigns Chart and the other element fields; the name registration below would pass
            // null if these two calls were swapped.
            SetContent();
            // GraphViewModel.GetGraphStream looks the chart up with FindByName<SfChart>("Chart").
            NameScope.GetNameScope(this)?.RegisterName(nameof(Chart), Chart);
        }
        /// <summary>
        /// Replaces whatever context the page had with an object exposing only these four
        /// properties, so while it is set, bindings such as BackCommand, ChartVM or IsBusy find no
        /// matching property and stay at their defaults.
        /// </summary>
        private void SetPageProperties()
        {
            // Anonymous type with empty strings so template bindings such as TS_Local and
            // Temp_Format resolve to blank text instead of failing.
            bindingContext = new
            {
                TS_Local = string.Empty,
                Temp_Format = string.Empty,                
                Humid_Format = string.Empty,
                TempUnits = tempUnits,
            };

            // Setting the page context flows down to every child that has not set its own, and it
            // re-evaluates the chart's ChartVM binding.
            BindingContext = bindingContext;
        }
        #endregion Constructor scope

        /// <summary>
        /// Builds the page in code; chart children bind against the ChartVM context.
        /// </summary>
        private void SetContent()
        {
            // Root layout of the page; stored in a field and assigned to Content at the end of
            // this method.
            stack = new StackLayout();

            // Templates keyed here live in the stack's resources, not the page's, while the
            // ambient and probe loaders read root.Resources on the page.
            var templates = new ResourceDictionary();
            stack.Resources = templates;

            var ambientRangeTemplate = new DataTemplate();
            var ambientRangeLoader = new AmbientRangeTemplateLoader();
            // Records the template, the dictionary, the stack and the page, in that order from
            // innermost to outermost.
            ambientRangeLoader.parentValues = new object[] { ambientRangeTemplate, templates, stack, this };
            ambientRangeLoader.root = this;
            ((IDataTemplate)ambientRangeTemplate).LoadTemplate = ambientRangeLoader.LoadDataTemplate;
            // Registered under the same key the ambient loader looks up in the page resources.
            templates.Add("AmbientRangeTemplate", ambientRangeTemplate);

            var probeRangeTemplate = new DataTemplate();
            var probeRangeLoader = new ProbeRangeTemplateLoader();
            probeRangeLoader.parentValues = new object[] { probeRangeTemplate, templates, stack, this };
            probeRangeLoader.root = this;
            ((IDataTemplate)probeRangeTemplate).LoadTemplate = probeRangeLoader.LoadDataTemplate;
            templates.Add("ProbeRangeTemplate", probeRangeTemplate);

            var humidityTemplate = new DataTemplate();
            var humidityLoader = new HumidityTemplateLoader();
            humidityLoader.parentValues = new object[] { humidityTemplate, templates, stack, this };
            humidityLoader.root = this;
            ((IDataTemplate)humidityTemplate).LoadTemplate = humidityLoader.LoadDataTemplate;
            templates.Add("HumidityTemplate", humidityTemplate);

            // A fixed literal; the visible header text comes from Res.Graph_ on the label below.
            Title = "Graph";
            // The cast throws if the resource is absent or is not a Color, so both keys must be
            // defined in the application resources.
            this.SetAppThemeColor(BackgroundColorProperty,
                (Color)Application.Current.Resources["AppBackgroundColor"],
                (Color)Application.Current.Resources["AppBackgroundDarkColor"]);

            stack.Margin = new Thickness(0);

            // Layers the rounded background box and the toolbar on top of one another in one
            // absolute container.
            var header = new AbsoluteLayout
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0)
            };
            header.SetAppThemeColor(BackgroundColorProperty, Color.White, Color.Black);

            // CornerRadius order is top-left, top-right, bottom-left, bottom-right, so only the
            // two bottom corners are rounded by 20.
            var headerBackground = new BoxView
            {
                Color = (Color)Application.Current.Resources["Primary"],
                CornerRadius = new CornerRadius(0, 0, 20, 20)
            };
            // With WidthProportional, only the width (1) is a fraction; x, y and height stay
            // absolute. On a 400-wide header the box is 400 wide and 50 tall at the top-left.
            AbsoluteLayout.SetLayoutBounds(headerBackground, new Rectangle(0, 0, 1, 50));
            AbsoluteLayout.SetLayoutFlags(headerBackground, AbsoluteLayoutFlags.WidthProportional);
            header.Children.Add(headerBackground);

            var toolbar = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(10, 0, 10, 0)
            };
            // Width 0.95 is proportional and x 10, y 17 and height 17 are absolute; on a 400-wide
            // header the toolbar runs from x 10 to x 390.
            AbsoluteLayout.SetLayoutBounds(toolbar, new Rectangle(10, 17, 0.95, 17));
            AbsoluteLayout.SetLayoutFlags(toolbar, AbsoluteLayoutFlags.WidthProportional);

            // The image source is obtained by calling the ImgExt markup extension directly with a
            // null service provider.
            BackImage = new ImageButton
            {
                BackgroundColor = Color.Transparent,
                Source = new ImgExt { Source = "home_back" }.ProvideValue(null),
                Aspect = Aspect.Fill,
                WidthRequest = 24,
                HeightRequest = 22,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            // Resolves BackCommand on the page's BindingContext, since the toolbar sets no context
            // of its own.
            BackImage.SetBinding(ImageButton.CommandProperty, "BackCommand");
            toolbar.Children.Add(BackImage);

            var titleLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.White,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = Res.Graph_,
                Style = (Style)Application.Current.Resources["SecundaryLable"]
            };
            toolbar.Children.Add(titleLabel);

            ShareImage = new ImageButton
            {
                BackgroundColor = Color.Transparent,
                Source = new ImgExt { Source = "share" }.ProvideValue(null),
                Aspect = Aspect.AspectFit,
                WidthRequest = 30,
                HeightRequest = 30,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            ShareImage.SetBinding(ImageButton.CommandProperty, "ShareImageCommand");
            // Passes the share button itself to ShareImageCommand as the command parameter.
            ShareImage.CommandParameter = ShareImage;
            toolbar.Children.Add(ShareImage);

            header.Children.Add(toolbar);
            stack.Children.Add(header);

            // Created here rather than in XAML, which is why the constructor registers its name
            // afterwards.
            Chart = new SfChart
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(3)
            };
            // From here on, every binding on the chart, its axes and its series without an
            // explicit source resolves against ChartVM; if ChartVM is null they all get no value.
            Chart.SetBinding(BindingContextProperty, "ChartVM");
            Chart.SetAppThemeColor(BackgroundColorProperty, Color.White, Color.Black);

            var chartTitle = new ChartTitle();
            // The serial is the page's (GraphViewModel), not the chart's (ChartVM).
            chartTitle.SetBinding(ChartTitle.TextProperty, new Binding("BindingContext.SerialNumber", source: this));
            Chart.Title = chartTitle;

            // Tooltips for all series share this background shade; each series still chooses its
            // own template.
            Chart.ChartBehaviors.Add(new ChartTooltipBehavior
            {
                BackgroundColor = MyGlobals.uiGun
            });
            // Zoom and pan act on the time axis only, selection zooming is off, and the zoom level
            // is capped at 10000.
            Chart.ChartBehaviors.Add(new ChartZoomPanBehavior
            {
                EnableSelectionZooming = false,
                ZoomMode = ZoomMode.X,
                MaximumZoomLevel = 10000f
            });

            // Time axis; edge labels are shifted inside the plot area so that the full date and
            // time text is not clipped.
            Chart.PrimaryAxis = new DateTimeAxis
            {
                EdgeLabelsDrawingMode = EdgeLabelsDrawingMode.Shift,
                ZoomFactor = 10,
                ZoomPosition = 10,
                AxisLineStyle = new ChartLineStyle
                {
                    StrokeWidth = 1,
                    StrokeColor = MyGlobals.uiGun
                },
                LabelStyle = new ChartAxisLabelStyle { LabelFormat = "yyyy-MM-dd HH:mm:ss" }
            };

            // The label format string comes from TempSymbol on ChartVM, so the temperature unit
            // shown on the axis follows that value.
            var temperatureLabelStyle = new ChartAxisLabelStyle();
            temperatureLabelStyle.SetBinding(ChartLabelStyle.LabelFormatProperty, "TempSymbol");
            // Primary temperature axis on the left; ticks are spaced 2 units apart, for example
            // 20, 22, 24.
            Chart.SecondaryAxis = new NumericalAxis
            {
                ShowMajorGridLines = false,
                Interval = 2,
                OpposedPosition = false,
                LabelStyle = temperatureLabelStyle
            };

            // ToggleSeriesVisibility lets a tap on a legend entry hide or show that series.
            chartLegend = new ChartLegend
            {
                DockPosition = LegendPlacement.Right,
                ToggleSeriesVisibility = true,
                IconWidth = 10,
                IconHeight = 10
            };
            Chart.Legend = chartLegend;
            Chart.ColorModel = new ChartColorModel { Palette = ChartColorPalette.Pineapple };

            // All three series read X from TS and Y from Temp, so humidity items must expose their
            // value under Temp as well.
            ambientSeries = new FastLineSeries
            {
                XBindingPath = "TS",
                YBindingPath = "Temp",
                StrokeWidth = 2,
                Color = (Color)Application.Current.Resources["TemperatureLineColor"],
                Label = Res.AmbientRange,
                LegendIcon = ChartLegendIcon.Circle,
                EnableTooltip = true,
                TooltipTemplate = ambientRangeTemplate,
                ColorModel = new ChartColorModel { Palette = ChartColorPalette.Pineapple }
            };
            // Items come from ChartVM.AmbientRangeData; an empty or null source simply draws no
            // line.
            ambientSeries.SetBinding(ChartSeries.ItemsSourceProperty, "AmbientRangeData");
            Chart.Series.Add(ambientSeries);

            // No fixed Color here; the theme-dependent color is applied after construction below.
            probeSeries = new FastLineSeries
            {
                XBindingPath = "TS",
                YBindingPath = "Temp",
                StrokeWidth = 2,
                Label = Res.ProbeRange,
                LegendIcon = ChartLegendIcon.Circle,
                EnableTooltip = true,
                TooltipTemplate = probeRangeTemplate,
                ColorModel = new ChartColorModel { Palette = ChartColorPalette.Pineapple }
            };
            probeSeries.SetBinding(ChartSeries.ItemsSourceProperty, "ProbeRangeData");
            // Black on the light theme and white on the dark theme, to contrast with the chart
            // background set above.
            probeSeries.SetAppThemeColor(ChartSeries.ColorProperty, Color.Black, Color.White);
            // Legend entry and line visibility are bound separately, so ChartVM can hide the line
            // while keeping its legend entry, or the other way round.
            probeSeries.SetBinding(ChartSeries.IsVisibleOnLegendProperty, "IsVisibleOnLegend_P");
            probeSeries.SetBinding(ChartSeries.IsVisibleProperty, "IsVisible_P");
            Chart.Series.Add(probeSeries);

            // Secondary axis on the right for humidity; the format prints the number with no
            // decimals followed by a quoted literal "% ", so 45.6 shows as "46% " with no percent
            // scaling.
            humidityAxis = new NumericalAxis
            {
                OpposedPosition = true,
                AxisLineStyle = new ChartLineStyle { StrokeWidth = 0 },
                LabelStyle = new ChartAxisLabelStyle { LabelFormat = "#'% '" }
            };
            // ChartVM can hide this axis through IsVisible_YAXIS independently of the humidity
            // series.
            humidityAxis.SetBinding(ChartAxis.IsVisibleProperty, "IsVisible_YAXIS");

            // Because YAxis is set, humidity is scaled against the right-hand axis instead of the
            // temperature axis.
            humiditySeries = new FastLineSeries
            {
                XBindingPath = "TS",
                YBindingPath = "Temp",
                StrokeWidth = 2,
                Color = (Color)Application.Current.Resources["HumudityLineColor"],
                Label = Res.Humidity,
                LegendIcon = ChartLegendIcon.Circle,
                EnableTooltip = true,
                TooltipTemplate = humidityTemplate,
                YAxis = humidityAxis,
                ColorModel = new ChartColorModel { Palette = ChartColorPalette.Pineapple }
            };
            // Same pattern as the probe series: data, legend entry and line visibility each have
            // their own ChartVM property.
            humiditySeries.SetBinding(ChartSeries.ItemsSourceProperty, "HumidityData");
            humiditySeries.SetBinding(ChartSeries.IsVisibleOnLegendProperty, "IsVisibleOnLegend_H");
            humiditySeries.SetBinding(ChartSeries.IsVisibleProperty, "IsVisible_H");
            Chart.Series.Add(humiditySeries);

            stack.Children.Add(Chart);

            // The spinner sits below the chart and binds IsBusy on the page context, not on
            // ChartVM, because it is outside the chart.
            var busyIndicator = new ActivityIndicator { Color = Color.Red };
            busyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");
            busyIndicator.SetBinding(IsVisibleProperty, "IsBusy");
            stack.Children.Add(busyIndicator);

            // Setting Content last attaches the fully built tree in one step.
            Content = stack;
        }

        // Elements that SetContent creates in code; GraphView.xaml names none of them.
        private StackLayout stack;
        private ImageButton BackImage, ShareImage;
        private SfChart Chart;
        private ChartLegend chartLegend;
        private FastLineSeries ambientSeries, probeSeries, humiditySeries;
        private NumericalAxis humidityAxis;

        // Loaders in the shape SetContent uses. Ambient and probe take the XAML templates from the
        // page resources; humidity takes HumidityTemplateLoader below.
        private sealed class AmbientRangeTemplateLoader
        {
            /// <summary>
            /// Filled in by SetContent with the template, its dictionary, the stack and the page.
            /// </summary>
            internal object[] parentValues;
            internal GraphView root;
            /// <summary>
            /// Builds fresh content from the page's XAML template on each call; throws if the key
            /// is missing or is not a DataTemplate.
            /// </summary>
            internal object LoadDataTemplate() => ((DataTemplate)root.Resources["AmbientRangeTemplate"]).CreateContent();
        }

        private sealed class ProbeRangeTemplateLoader
        {
            internal object[] parentValues;
            internal GraphView root;
            /// <summary>
            /// Same lookup as the ambient loader, under the probe key.
            /// </summary>
            internal object LoadDataTemplate() => ((DataTemplate)root.Resources["ProbeRangeTemplate"]).CreateContent();
        }

        private sealed partial class HumidityTemplateLoader {
            /// <summary>
            /// Set by SetContent, like in the other two loaders.
            /// </summary>
            internal object[] parentValues;
            internal GraphView root;

            /// <summary>
            /// One shade is shared by the outer and inner layouts so the header reads as a single
            /// dark block.
            /// </summary>
            private static readonly Color HeaderBackground = MyGlobals.uiGun;

            /// <summary>
            /// Builds the header: caption, separator, then timestamp and temperature stacked with
            /// no spacing.
            /// </summary>
            internal object LoadDataTemplate() {
                var titleLabel = new Label {
                    Text = Res.Humidity,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    TextColor = Color.White,
                    FontAttributes = FontAttributes.Bold,
                    FontFamily = "Helvetica",
                    Margin = new Thickness(0)
                };
                // Applied after the initializer, so the platform-specific size overrides the
                // default size.
                ApplyFontSize(titleLabel);
                // Grid.Row has no effect inside the StackLayout that holds this label; the
                // children render in the order they are added to rootLayout, not by row.
                Grid.SetRow(titleLabel, 0);

                // A 0.75-unit white rule between the caption and the values.
                var separator = new BoxView {
                    Color = Color.White,
                    HeightRequest = 0.75,
                    Margin = new Thickness(0),
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                // As with the caption, the row is set but is not used by the StackLayout that
                // holds the separator.
                Grid.SetRow(separator, 1);

                // Shows the point's local timestamp, centered, on the top line of the values
                // block.
                var timestampLabel = new Label {
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    TextColor = Color.White,
                    FontAttributes = FontAttributes.Bold,
                    FontFamily = "Helvetica"
                };
                // Binds to the item's TS_Local property by name, so renaming that property leaves
                // the label empty without a compile error.
                timestampLabel.SetBinding(Label.TextProperty, "TS_Local");
                // Sized before the margin is chosen; the two settings do not depend on each other.
                ApplyFontSize(timestampLabel);
                // On WPF the timestamp gets a 3-unit left inset and the temperature below gets a
                // matching right inset; other platforms use no margin and rely on the 3-unit
                // padding of valuesLayout.
                timestampLabel.Margin = Device.RuntimePlatform == Device.WPF ? new Thickness(3, 0, 0, 0) : new Thickness(0);

                // Second line of the values block; shows the formatted value of the tooltip point.
                var temperatureLabel = new Label {
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    TextColor = Color.White,
                    FontAttributes = FontAttributes.Bold,
                    FontFamily = "Helvetica"
                };
                // Binds Temp_Format from the tooltip item even though this is the humidity
                // tooltip; if that property is absent, the line stays empty.
                temperatureLabel.SetBinding(Label.TextProperty, "Temp_Format");
                // The matching right inset for WPF that pairs with the timestamp's left inset.
                temperatureLabel.Margin = Device.RuntimePlatform == Device.WPF ? new Thickness(0, 0, 3, 0) : new Thickness(0);
                ApplyFontSize(temperatureLabel);

                // Spacing 0 keeps the two values touching; the 3-unit padding is the only gap
                // around them.
                var valuesLayout = new StackLayout {
                    Orientation = StackOrientation.Vertical,
                    VerticalOptions = LayoutOptions.Center,
                    BackgroundColor = HeaderBackground,
                    Spacing = 0,
                    Padding = new Thickness(3),
                    Margin = new Thickness(0)
                };
                // Children render top to bottom in the order they are added: timestamp, then
                // value.
                valuesLayout.Children.Add(timestampLabel);
                valuesLayout.Children.Add(temperatureLabel);

                // Uses the same background as valuesLayout, so the whole tooltip reads as one
                // block.
                var rootLayout = new StackLayout {
                    BackgroundColor = HeaderBackground
                };
                // Caption first, then the separator, then the values.
                rootLayout.Children.Add(titleLabel);
                rootLayout.Children.Add(separator);
                rootLayout.Children.Add(valuesLayout);
                return rootLayout;
            }

            /// <summary>
            /// Only Android and iOS phones (12) and iOS tablets (16) get an explicit size; WPF and
            /// other idioms keep the platform's default font size.
            /// </summary>
            private static void ApplyFontSize(Label label) {
                // Every Android idiom gets 12, whether phone or tablet.
                if (Device.RuntimePlatform == Device.Android) {
                    label.FontSize = 12;
                }
                else if (Device.RuntimePlatform == Device.iOS) {
                    // On iOS, only phone and tablet idioms are sized; any other iOS idiom keeps
                    // the default size.
                    if (Device.Idiom == TargetIdiom.Phone) {
                        label.FontSize = 12;
                    }
                    else if (Device.Idiom == TargetIdiom.Tablet) {
                        label.FontSize = 16;
                    }
                }
            }
        }
    }
}
