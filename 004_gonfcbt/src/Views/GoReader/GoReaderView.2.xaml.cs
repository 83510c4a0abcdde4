namespace go_nfc_bt.Views.GoReader
{
    using System.Diagnostics.CodeAnalysis;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
	using Cargo.MELMENO.Core.Behaviors;
    using go_nfc_bt.Extension;

	[XamlCompilation(XamlCompilationOptions.Compile)]
    [XamlFilePath("Views\\GoReader\\GoReaderView.xaml")]
	public partial class GoReaderView : ContentPage
	{
        /// <summary>
        /// Layout order matters: header, scan frame, downloaded list, then in-range list, stacked
        /// top to bottom.
        /// </summary>
        private void InitializeComponent()
        {
            var mainStack = new StackLayout();
            mainStack.SetAppThemeColor(VisualElement.BackgroundColorProperty, (Color)FindResource("AppBackgroundColor"), (Color)FindResource("AppBackgroundDarkColor"));

            var header = new AbsoluteLayout
            {
                Margin = 0,
                Padding = 0
            };
            header.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.White, Color.Black);

            var topBox = new BoxView
            {
                Color = (Color)FindResource("BlueColor"),
                CornerRadius = new CornerRadius(0, 0, 20, 20)
            };
            topBox.SetBinding(AbsoluteLayout.LayoutBoundsProperty, "TopBlueFrameRect");
            AbsoluteLayout.SetLayoutFlags(topBox, AbsoluteLayoutFlags.WidthProportional);
            header.Children.Add(topBox);

            var toolbar = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = OnPlatform(new Thickness(10, 5, 10, 0), new Thickness(10, 0, 10, 0))
            };
            AbsoluteLayout.SetLayoutBounds(toolbar, OnPlatform(new Rectangle(10, 10, 0.95, 40), new Rectangle(10, 30, 0.97, 40)));
            AbsoluteLayout.SetLayoutFlags(toolbar, AbsoluteLayoutFlags.WidthProportional);

            var searchButton = new ImageButton
            {
                BackgroundColor = Color.Transparent,
                Source = LoadImage("search"),
                Padding = 7,
                WidthRequest = 36,
                HeightRequest = 36,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            searchButton.SetBinding(ImageButton.CommandProperty, "SearchCommand");
            toolbar.Children.Add(searchButton);

            var titleLabel = new Label
            {
                Text = "GO READER",
                FontAttributes = FontAttributes.Bold,
                Style = (Style)FindResource("SecundaryLable"),
                TextColor = Color.White,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            titleLabel.SetBinding(VisualElement.IsVisibleProperty, "TitleVisible");
            toolbar.Children.Add(titleLabel);

            var searchEntry = new Entry
            {
                Margin = new Thickness(5, 0),
                BackgroundColor = Color.Transparent,
                FontAttributes = FontAttributes.Bold,
                Style = (Style)FindResource("SecundaryLable"),
                TextColor = Color.White,
                FontSize = 15,
                Placeholder = "",
                HeightRequest = 20,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            searchEntry.SetBinding(VisualElement.IsVisibleProperty, "SearchVisible");
            searchEntry.SetBinding(Entry.TextProperty, "SearchText");
            var completedBehavior = new EventToCommandBehavior();
            completedBehavior.SetValue(EventToCommandBehavior.EventNameProperty, "Completed");
            completedBehavior.SetBinding(EventToCommandBehavior.CommandProperty, "CompletedCommand");
            searchEntry.Behaviors.Add(completedBehavior);
            toolbar.Children.Add(searchEntry);

            var refreshButton = new ImageButton
            {
                Source = LoadImage("refresh"),
                BackgroundColor = Color.Transparent,
                Padding = 7,
                Aspect = Aspect.AspectFit,
                Margin = new Thickness(0, 0, 10, 0),
                WidthRequest = 36,
                HeightRequest = 36,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            refreshButton.SetBinding(ImageButton.CommandProperty, "RefreshCommand");
            toolbar.Children.Add(refreshButton);

            var settingsButton = new ImageButton
            {
                Source = LoadImage("settings"),
                BackgroundColor = Color.Transparent,
                Padding = 7,
                Aspect = Aspect.AspectFit,
                Margin = new Thickness(0, 0, 10, 0),
                WidthRequest = 45,
                HeightRequest = 45,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            settingsButton.SetBinding(ImageButton.CommandProperty, "SeetingCommand");
            toolbar.Children.Add(settingsButton);
            header.Children.Add(toolbar);

            var siteLabel = new Label
            {
                Style = (Style)FindResource("SecundaryLable"),
                TextColor = Color.White,
                MaxLines = 2,
                FontSize = 15,
                VerticalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Margin = new Thickness(0, 0, 20, 0),
                TextDecorations = TextDecorations.Underline
            };
            siteLabel.SetBinding(VisualElement.IsVisibleProperty, "SiteNameVisible");
            siteLabel.SetBinding(Label.TextProperty, "SelectedSiteTxt");
            AbsoluteLayout.SetLayoutBounds(siteLabel, OnPlatform(new Rectangle(70, 65, 10, 60), new Rectangle(65, 73, 0.9, 60)));
            AbsoluteLayout.SetLayoutFlags(siteLabel, AbsoluteLayoutFlags.WidthProportional);
            var siteTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            siteTap.SetBinding(TapGestureRecognizer.CommandProperty, "SiteNameTappedCommand");
            siteLabel.GestureRecognizers.Add(siteTap);
            header.Children.Add(siteLabel);

            var tabsFrame = new Frame
            {
                CornerRadius = 5,
                HasShadow = true,
                HeightRequest = 60,
                VerticalOptions = LayoutOptions.Center,
                Padding = 0,
                Margin = 0,
                IsClippedToBounds = true
            };
            tabsFrame.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.White, Color.Black);
            tabsFrame.SetBinding(AbsoluteLayout.LayoutBoundsProperty, "TopSelectionTabsFrameRect");
            AbsoluteLayout.SetLayoutFlags(tabsFrame, AbsoluteLayoutFlags.WidthProportional);

            var tabsGrid = new Grid
            {
                ColumnSpacing = 0,
                Margin = 0,
                Padding = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = 60 },
                    new RowDefinition { Height = 3 }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) }
                }
            };
            var styleConverter = (IValueConverter)FindResource("styleConverter");

            InRangeBtn = new CustomButton
            {
                CornerRadius = 0,
                BorderWidth = 0.5,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = OnPlatform(14d, OnIdiom(14d, 18d))
            };
            Grid.SetRow(InRangeBtn, 0);
            Grid.SetColumn(InRangeBtn, 0);
            InRangeBtn.SetBinding(Button.TextProperty, "InRangeText");
            InRangeBtn.SetAppThemeColor(Button.BorderColorProperty, Color.LightGray, (Color)FindResource("BoxBackgroundForDark"));
            InRangeBtn.SetBinding(Button.CommandProperty, "InRangeCommand");
            InRangeBtn.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.White, Color.Black);
            InRangeBtn.SetBinding(Button.TextColorProperty, new Binding("InRangeTextColor", converter: styleConverter));
            InRangeBtn.SetBinding(VisualElement.IsEnabledProperty, "IsEnabledNFC");
            tabsGrid.Children.Add(InRangeBtn);

            InRangeLine = new BoxView
            {
                Margin = new Thickness(25, -8, 25, 0),
                IsVisible = true
            };
            Grid.SetRow(InRangeLine, 1);
            Grid.SetColumn(InRangeLine, 0);
            InRangeLine.SetBinding(VisualElement.BackgroundColorProperty, new Binding("InRangeLineColor", converter: styleConverter));
            tabsGrid.Children.Add(InRangeLine);

            PreviouslyDownloadedBtn = new CustomButton
            {
                Text = Resx.Resources.Previouslydownloaded_,
                CornerRadius = 0,
                BorderWidth = 0.5,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = OnPlatform(14d, OnIdiom(14d, 18d))
            };
            Grid.SetRow(PreviouslyDownloadedBtn, 0);
            Grid.SetColumn(PreviouslyDownloadedBtn, 1);
            PreviouslyDownloadedBtn.SetAppThemeColor(Button.BorderColorProperty, Color.LightGray, (Color)FindResource("BoxBackgroundForDark"));
            PreviouslyDownloadedBtn.SetBinding(Button.CommandProperty, "PreviousDownloadCommand");
            PreviouslyDownloadedBtn.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.White, Color.Black);
            PreviouslyDownloadedBtn.SetBinding(Button.TextColorProperty, new Binding("PreviouslyDownloadedTextColor", converter: styleConverter));
            tabsGrid.Children.Add(PreviouslyDownloadedBtn);

            PreviouslyDownloadedLine = new BoxView
            {
                Margin = new Thickness(25, -8, 25, 0),
                IsVisible = true
            };
            Grid.SetRow(PreviouslyDownloadedLine, 1);
            Grid.SetColumn(PreviouslyDownloadedLine, 1);
            PreviouslyDownloadedLine.SetBinding(VisualElement.BackgroundColorProperty, new Binding("DownloadedLineColor", converter: styleConverter));
            tabsGrid.Children.Add(PreviouslyDownloadedLine);

            tabsFrame.Content = tabsGrid;
            header.Children.Add(tabsFrame);
            mainStack.Children.Add(header);

            var scanFrame = new Frame
            {
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(15, 7, 15, 0),
                Margin = 0
            };
            scanFrame.SetBinding(VisualElement.IsVisibleProperty, "ScanframeVisible");

            var scanStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HeightRequest = 20,
                Spacing = 15,
                BackgroundColor = Color.Transparent,
                Margin = 0
            };

            var scanLabel = new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Start
            };
            scanLabel.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
            scanLabel.SetBinding(Label.TextProperty, "_BT_ScanText");
            scanLabel.SetBinding(VisualElement.IsVisibleProperty, "IsBTScanLabelVisible");
            scanStack.Children.Add(scanLabel);

            var spinner = new ActivityIndicator { HorizontalOptions = LayoutOptions.Start };
            spinner.SetBinding(ActivityIndicator.IsRunningProperty, "IsSpinngEnable");
            spinner.SetBinding(VisualElement.IsVisibleProperty, "IsSpinngEnable");
            scanStack.Children.Add(spinner);

            var restartLabel = new Label
            {
                TextColor = (Color)FindResource("BlueColor"),
                Text = Resx.Resources.RestartScan,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            restartLabel.SetBinding(VisualElement.IsVisibleProperty, "IsVisble_BT_Refresh");
            var restartTap = new TapGestureRecognizer();
            restartTap.SetBinding(TapGestureRecognizer.CommandProperty, "Onclick_BT_RefreshCommand");
            restartLabel.GestureRecognizers.Add(restartTap);
            scanStack.Children.Add(restartLabel);

            scanFrame.Content = scanStack;
            mainStack.Children.Add(scanFrame);

            var downloadedStack = new StackLayout { BackgroundColor = Color.Transparent };
            DownloadedList = new ListView
            {
                SeparatorVisibility = SeparatorVisibility.None,
                HasUnevenRows = true,
                Margin = new Thickness(10, 0, 10, 0),
                Header = "",
                Footer = ""
            };
            DownloadedList.SetBinding(VisualElement.IsVisibleProperty, "DownloadedList");
            DownloadedList.SetBinding(ListView.ItemsSourceProperty, "GoReaderDownloaded");
            DownloadedList.SetAppThemeColor(VisualElement.BackgroundColorProperty, (Color)FindResource("AppBackgroundColor"), (Color)FindResource("BoxBackgroundForDark"));
            DownloadedList.SetBinding(ItemTappedCommandListView.ItemTappedCommandProperty, "SelectedCommand");
            var downloadedHeaderTemplate = new DataTemplate();
            ((Xamarin.Forms.Internals.IDataTemplate)downloadedHeaderTemplate).LoadTemplate = new DownloadedHeaderLoader
            {
                parentValues = new object[] { downloadedHeaderTemplate, DownloadedList, downloadedStack, mainStack, this },
                root = this
            }.LoadDataTemplate;
            DownloadedList.HeaderTemplate = downloadedHeaderTemplate;
            var downloadedItemTemplate = new DataTemplate();
            ((Xamarin.Forms.Internals.IDataTemplate)downloadedItemTemplate).LoadTemplate = new DownloadedItemLoader
            {
                parentValues = new object[] { downloadedItemTemplate, DownloadedList, downloadedStack, mainStack, this },
                root = this
            }.LoadDataTemplate;
            DownloadedList.ItemTemplate = downloadedItemTemplate;
            downloadedStack.Children.Add(DownloadedList);
            mainStack.Children.Add(downloadedStack);

            var inRangeStack = new StackLayout
            {
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(0, -6, 0, 0)
            };
            InRangeList = new ListView
            {
                SeparatorVisibility = SeparatorVisibility.None,
                HasUnevenRows = true,
                Margin = 10,
                Header = "",
                Footer = ""
            };
            InRangeList.SetBinding(VisualElement.IsVisibleProperty, "InRangeList");
            InRangeList.SetBinding(ListView.ItemsSourceProperty, "ScannedBluetooths");
            InRangeList.SetAppThemeColor(VisualElement.BackgroundColorProperty, (Color)FindResource("AppBackgroundColor"), (Color)FindResource("BoxBackgroundForDark"));
            InRangeList.SetBinding(ItemTappedCommandListView.ItemTappedCommandProperty, "SelectedInRangeCommand");
            var inRangeHeaderTemplate = new DataTemplate();
            ((Xamarin.Forms.Internals.IDataTemplate)inRangeHeaderTemplate).LoadTemplate = new InRangeHeaderLoader
            {
                parentValues = new object[] { inRangeHeaderTemplate, InRangeList, inRangeStack, mainStack, this },
                root = this
            }.LoadDataTemplate;
            InRangeList.HeaderTemplate = inRangeHeaderTemplate;
            var inRangeItemTemplate = new DataTemplate();
            ((Xamarin.Forms.Internals.IDataTemplate)inRangeItemTemplate).LoadTemplate = new InRangeItemLoader
            {
                parentValues = new object[] { inRangeItemTemplate, InRangeList, inRangeStack, mainStack, this },
                root = this
            }.LoadDataTemplate;
            InRangeList.ItemTemplate = inRangeItemTemplate;
            inRangeStack.Children.Add(InRangeList);
            mainStack.Children.Add(inRangeStack);

            Content = mainStack;
        }

        private object FindResource(string key)
        {
            // Looks in the page's own resources first, then the application's; a key in neither
            // throws from the application dictionary, so every key used in the layout must exist
            // in one of them.
            return Resources.TryGetValue(key, out var value) ? value : Application.Current.Resources[key];
        }

        private static ImageSource LoadImage(string name)
        {
            return (ImageSource)((IMarkupExtension)new ImgExt { Source = name }).ProvideValue(null);
        }

        private static T OnPlatform<T>(T android, T iOS)
        {
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    return android;
                case Device.iOS:
                    return iOS;
                default:
                    // Platforms other than Android and iOS get default(T): zero-sized thickness
                    // and bounds, or 0 font size.
                    return default(T);
            }
        }

        private static T OnIdiom<T>(T phone, T tablet)
        {
            switch (Device.Idiom)
            {
                case TargetIdiom.Phone:
                    return phone;
                case TargetIdiom.Tablet:
                    return tablet;
                default:
                    return default(T);
            }
        }
	}
}
