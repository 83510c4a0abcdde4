using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Syncfusion.SfChart.XForms;
using go_nfc_bt.Extension;

using Res = go_nfc_bt.Resx.Resources;

namespace go_nfc_bt.Views
{
    public partial class GraphView : ContentPage
    {
        /// <summary>
        /// Builds the page in code; chart children bind against the ChartVM context.
        /// </summary>
        private void InitializeComponent()
        {
            stack = new StackLayout();

            var templates = new ResourceDictionary();
            stack.Resources = templates;

            var ambientRangeTemplate = new DataTemplate();
            var ambientRangeLoader = new AmbientRangeTemplateLoader();
            ambientRangeLoader.parentValues = new object[] { ambientRangeTemplate, templates, stack, this };
            ambientRangeLoader.root = this;
            ((IDataTemplate)ambientRangeTemplate).LoadTemplate = ambientRangeLoader.LoadDataTemplate;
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

            Title = "Graph";
            this.SetAppThemeColor(BackgroundColorProperty,
                (Color)Application.Current.Resources["AppBackgroundColor"],
                (Color)Application.Current.Resources["AppBackgroundDarkColor"]);

            stack.Margin = new Thickness(0);

            var header = new AbsoluteLayout
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0)
            };
            header.SetAppThemeColor(BackgroundColorProperty, Color.White, Color.Black);

            var headerBackground = new BoxView
            {
                Color = (Color)Application.Current.Resources["Primary"],
                CornerRadius = new CornerRadius(0, 0, 20, 20)
            };
            AbsoluteLayout.SetLayoutBounds(headerBackground, new Rectangle(0, 0, 1, 50));
            AbsoluteLayout.SetLayoutFlags(headerBackground, AbsoluteLayoutFlags.WidthProportional);
            header.Children.Add(headerBackground);

            var toolbar = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(10, 0, 10, 0)
            };
            AbsoluteLayout.SetLayoutBounds(toolbar, new Rectangle(10, 17, 0.95, 17));
            AbsoluteLayout.SetLayoutFlags(toolbar, AbsoluteLayoutFlags.WidthProportional);

            BackImage = new ImageButton
            {
                BackgroundColor = Color.Transparent,
                Source = (ImageSource)((IMarkupExtension)new ImgExt { Source = "home_back" }).ProvideValue(null),
                Aspect = Aspect.Fill,
                WidthRequest = 24,
                HeightRequest = 22,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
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
                Source = (ImageSource)((IMarkupExtension)new ImgExt { Source = "share" }).ProvideValue(null),
                Aspect = Aspect.AspectFit,
                WidthRequest = 30,
                HeightRequest = 30,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            ShareImage.SetBinding(ImageButton.CommandProperty, "ShareImageCommand");
            ShareImage.CommandParameter = ShareImage;
            toolbar.Children.Add(ShareImage);

            header.Children.Add(toolbar);
            stack.Children.Add(header);

            Chart = new SfChart
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(3)
            };
            Chart.SetBinding(BindingContextProperty, "ChartVM");
            Chart.SetAppThemeColor(BackgroundColorProperty, Color.White, Color.Black);

            var chartTitle = new ChartTitle();
            chartTitle.SetBinding(ChartTitle.TextProperty, "SerialNumber");
            Chart.Title = chartTitle;

            Chart.ChartBehaviors.Add(new ChartTooltipBehavior
            {
                BackgroundColor = Color.FromRgb(64, 64, 65)
            });
            Chart.ChartBehaviors.Add(new ChartZoomPanBehavior
            {
                EnableSelectionZooming = false,
                ZoomMode = ZoomMode.X,
                MaximumZoomLevel = 10000f
            });

            Chart.PrimaryAxis = new DateTimeAxis
            {
                EdgeLabelsDrawingMode = EdgeLabelsDrawingMode.Shift,
                ZoomFactor = 10,
                ZoomPosition = 10,
                AxisLineStyle = new ChartLineStyle
                {
                    StrokeWidth = 1,
                    StrokeColor = Color.FromRgb(64, 64, 65)
                },
                LabelStyle = new ChartAxisLabelStyle { LabelFormat = "yyyy-MM-dd hh:mm:ss" }
            };

            var temperatureLabelStyle = new ChartAxisLabelStyle();
            temperatureLabelStyle.SetBinding(ChartLabelStyle.LabelFormatProperty, "TempSymbol");
            Chart.SecondaryAxis = new NumericalAxis
            {
                ShowMajorGridLines = false,
                Interval = 2,
                OpposedPosition = false,
                LabelStyle = temperatureLabelStyle
            };

            chartLegend = new ChartLegend
            {
                DockPosition = LegendPlacement.Right,
                ToggleSeriesVisibility = true,
                IconWidth = 10,
                IconHeight = 10
            };
            Chart.Legend = chartLegend;
            Chart.ColorModel = new ChartColorModel { Palette = ChartColorPalette.Pineapple };

            splineSeries1 = new FastLineSeries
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
            splineSeries1.SetBinding(ChartSeries.ItemsSourceProperty, "AmbientRangeData");
            Chart.Series.Add(splineSeries1);

            splineSeries2 = new FastLineSeries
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
            splineSeries2.SetBinding(ChartSeries.ItemsSourceProperty, "ProbeRangeData");
            splineSeries2.SetAppThemeColor(ChartSeries.ColorProperty, Color.Black, Color.White);
            splineSeries2.SetBinding(ChartSeries.IsVisibleOnLegendProperty, "IsVisibleOnLegend_P");
            splineSeries2.SetBinding(ChartSeries.IsVisibleProperty, "IsVisible_P");
            Chart.Series.Add(splineSeries2);

            yxais = new NumericalAxis
            {
                OpposedPosition = true,
                AxisLineStyle = new ChartLineStyle { StrokeWidth = 0 },
                LabelStyle = new ChartAxisLabelStyle { LabelFormat = "#'% '" }
            };
            yxais.SetBinding(ChartAxis.IsVisibleProperty, "IsVisible_YAXIS");

            splineSeries3 = new FastLineSeries
            {
                XBindingPath = "TS",
                YBindingPath = "Temp",
                StrokeWidth = 2,
                Color = (Color)Application.Current.Resources["HumudityLineColor"],
                Label = Res.Humidity,
                LegendIcon = ChartLegendIcon.Circle,
                EnableTooltip = true,
                TooltipTemplate = humidityTemplate,
                YAxis = yxais,
                ColorModel = new ChartColorModel { Palette = ChartColorPalette.Pineapple }
            };
            splineSeries3.SetBinding(ChartSeries.ItemsSourceProperty, "HumidityData");
            splineSeries3.SetBinding(ChartSeries.IsVisibleOnLegendProperty, "IsVisibleOnLegend_H");
            splineSeries3.SetBinding(ChartSeries.IsVisibleProperty, "IsVisible_H");
            Chart.Series.Add(splineSeries3);

            stack.Children.Add(Chart);

            var busyIndicator = new ActivityIndicator { Color = Color.Red };
            busyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");
            busyIndicator.SetBinding(IsVisibleProperty, "IsBusy");
            stack.Children.Add(busyIndicator);

            Content = stack;
        }
    }
}
