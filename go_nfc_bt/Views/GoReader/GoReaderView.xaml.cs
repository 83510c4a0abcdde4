/*
 * Builds the reader's main page in code: a themed header with toolbar, site label and two tab
 * buttons, a Bluetooth scan status strip, then a downloaded list and an in-range list stacked
 * below. Nearly every visible or interactive part binds by property name to the page's
 * BindingContext, which OnAppearing and OnDisappearing expect to be a GoReaderViewModel and drive
 * through Reload and ViewModelClear. List templates come from small loader classes whose
 * LoadDataTemplate is set as each template's load function. The downloaded list creates its views
 * from DataTemplates in the resources; the in-range list's rows are built in code. Resource
 * lookups go through FindResource, and small platform and idiom helpers choose sizes and positions
 * for Android and iOS.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Cargo.MELMENO.Core.Behaviors;
using go_nfc_bt.Extension;
using Xamarin.Forms.Internals;
using Plugin.NFC;
using Rg.Plugins.Popup.Services;
using Newtonsoft.Json;
using Plugin.BLE;
using Plugin.BLE.Abstractions.EventArgs;
using Cargo.MELMENO.Setting;
using Cargo.MELMENO.Services;
using go_nfc_bt.Resx;
using MvvmHelpers;
using go_nfc_bt.ViewModels;
using System.Runtime.CompilerServices;
using Microsoft.AppCenter.Analytics;
using Syncfusion.SfChart.XForms;
namespace go_nfc_bt.Views.GoReader
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GoReaderView : ContentPage
    {
        /// <summary>
        /// Builds the page from its compiled XAML.
        /// Runs once per page instance; the back-button flag below is an attached property that
        /// only a hosting NavigationPage reads, so it has no effect when shown outside one.
        /// </summary>
        public GoReaderView()
        {
            // Must come first: it builds the page resources, the downloaded list's templates.
            InitializeComponent();

            // Runs after InitializeComponent so the XAML-built header and row templates exist
            // when content is set.
            this.SetContent();
            // The row template in GoReaderView.xaml finds DownloadedList by name (x:Reference); the list is built in code.
            NameScope.GetNameScope(this)?.RegisterName(nameof(DownloadedList), DownloadedList);
            // The stock bar is hidden because the blue header built in SetContent draws its own
            // toolbar. Like the back-button flag, this only takes effect inside a NavigationPage.
            NavigationPage.SetHasNavigationBar(this, false);

            // Hide the back button on the root view
            NavigationPage.SetHasBackButton(this, false);
        }
        /// <summary>
        /// Clearing on leave means each return starts fresh from Reload.
        /// </summary>
        protected override void OnDisappearing()
        {
            (BindingContext as ViewModels.GoReaderViewModel).ViewModelClear();
            // The as-cast above gives null for any other BindingContext type, so the
            // ViewModelClear call would throw before this base call runs.
            base.OnDisappearing();
        }
        /// <summary>
        /// Reloads on every appearance; BindingContext must already be a GoReaderViewModel here.
        /// </summary>
        protected override void OnAppearing()
        {
            (BindingContext as ViewModels.GoReaderViewModel).Reload();
            // Reload runs before the base handler, so the view model is refreshed before anything
            // hooked to the page's Appearing event sees it.
            base.OnAppearing();
        }

        /// <summary>
        /// Layout order matters: header, scan frame, downloaded list, then in-range list, stacked
        /// top to bottom.
        /// </summary>
        private void SetContent()
        {
            // Vertical by default. Its four children are added in order further down (header, scan
            // frame, downloaded stack, in-range stack), and that order is the on-screen order.
            var mainStack = new StackLayout();
            // SetAppThemeColor takes the light-theme value first and the dark-theme value second,
            // and it follows theme changes while the page is shown.
            mainStack.SetAppThemeColor(VisualElement.BackgroundColorProperty, (Color)FindResource("AppBackgroundColor"), (Color)FindResource("AppBackgroundDarkColor"));

            // An AbsoluteLayout lets the blue box, toolbar, site label and tab frame overlap at
            // fixed coordinates instead of stacking.
            var header = new AbsoluteLayout
            {
                Margin = 0,
                Padding = 0
            };
            header.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.White, Color.Black);

            // Only the two bottom corners are rounded, by 20 units each, so the box reads as a
            // banner hanging from the top edge.
            var topBox = new BoxView
            {
                Color = (Color)FindResource("BlueColor"),
                CornerRadius = new CornerRadius(0, 0, 20, 20)
            };
            // The view model sets this box's bounds. With the WidthProportional flag on the next
            // line, the width is a fraction of the header width (1 means full width), while x, y
            // and height stay in device units.
            topBox.SetBinding(AbsoluteLayout.LayoutBoundsProperty, "TopBlueFrameRect");
            AbsoluteLayout.SetLayoutFlags(topBox, AbsoluteLayoutFlags.WidthProportional);
            header.Children.Add(topBox);

            // The top padding is 5 on Android and 0 on iOS. On other platforms OnPlatform gives a
            // zero thickness.
            var toolbar = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = OnPlatform(new Thickness(10, 5, 10, 0), new Thickness(10, 0, 10, 0))
            };
            // Android places the toolbar at (10,10) and iOS at (10,30), 40 units high. The width
            // is a fraction (0.95 or 0.97) of the header width because of the flag below.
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
            // Binding paths here are plain strings resolved against the inherited BindingContext.
            // A path the view model lacks raises no exception; the button just gets no command.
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
            // TitleVisible and SearchVisible, bound on the search entry below, share the toolbar's
            // middle slot. The view model decides which one shows.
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
            // The behavior listens for the Entry's Completed event, raised when the user presses
            // Return, and runs CompletedCommand. The event name is set before the command binding
            // is attached.
            var completedBehavior = new EventToCommandBehavior();
            completedBehavior.SetValue(EventToCommandBehavior.EventNameProperty, "Completed");
            completedBehavior.SetBinding(EventToCommandBehavior.CommandProperty, "CompletedCommand");
            searchEntry.Behaviors.Add(completedBehavior);
            toolbar.Children.Add(searchEntry);

            // Same 36-unit square as the search button, with a 10-unit right margin separating it
            // from the settings button.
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
            // The path must match the view model's property name exactly as it is spelled here.
            settingsButton.SetBinding(ImageButton.CommandProperty, "SeetingCommand");
            toolbar.Children.Add(settingsButton);
            header.Children.Add(toolbar);

            // Underlined and limited to two lines. The tap recognizer added below makes the site
            // name act as a link.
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
            // Android puts the label at (70,65) and iOS at (65,73), 60 units high. The 0.9 width
            // is a fraction of the header width.
            AbsoluteLayout.SetLayoutBounds(siteLabel, OnPlatform(new Rectangle(70, 65, 0.9, 60), new Rectangle(65, 73, 0.9, 60)));
            AbsoluteLayout.SetLayoutFlags(siteLabel, AbsoluteLayoutFlags.WidthProportional);
            var siteTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            siteTap.SetBinding(TapGestureRecognizer.CommandProperty, "SiteNameTappedCommand");
            siteLabel.GestureRecognizers.Add(siteTap);
            header.Children.Add(siteLabel);

            // The tab strip floats over the blue box. IsClippedToBounds keeps the square button
            // corners inside the 5-unit rounded frame.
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
            // Bounds come from the view model, as with the blue box, so both can be moved
            // together.
            tabsFrame.SetBinding(AbsoluteLayout.LayoutBoundsProperty, "TopSelectionTabsFrameRect");
            AbsoluteLayout.SetLayoutFlags(tabsFrame, AbsoluteLayoutFlags.WidthProportional);

            // Two 50-star columns split the width in half. Row 0 (60 units) holds the tab buttons
            // and row 1 (3 units) holds their underline bars.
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
            // This converter is shared by the four colour bindings below, which pass view model
            // values through it to get the tab text and underline colours.
            var styleConverter = (IValueConverter)FindResource("styleConverter");

            // Font size is 14 on Android, 14 on iOS phones and 18 on iOS tablets. Any other iOS
            // idiom makes OnIdiom return 0.
            InRangeBtn = new CustomButton
            {
                CornerRadius = 0,
                BorderWidth = 0.5,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = OnPlatform(14d, OnIdiom(14d, 18d))
            };
            Grid.SetRow(InRangeBtn, 0);
            Grid.SetColumn(InRangeBtn, 0);
            // Unlike the downloaded tab, whose text is a fixed resource string, this tab's caption
            // comes from the view model.
            InRangeBtn.SetBinding(Button.TextProperty, "InRangeText");
            InRangeBtn.SetAppThemeColor(Button.BorderColorProperty, Color.LightGray, (Color)FindResource("BoxBackgroundForDark"));
            InRangeBtn.SetBinding(Button.CommandProperty, "InRangeCommand");
            InRangeBtn.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.White, Color.Black);
            InRangeBtn.SetBinding(Button.TextColorProperty, new Binding("InRangeTextColor", converter: styleConverter));
            // Only the in-range tab has an enabled binding; the downloaded tab can always be
            // tapped.
            InRangeBtn.SetBinding(VisualElement.IsEnabledProperty, "IsEnabledNFC");
            tabsGrid.Children.Add(InRangeBtn);

            // The -8 top margin lifts the bar into the space above its 3-unit row. The 25-unit
            // side margins make it shorter than the button.
            InRangeLine = new BoxView
            {
                Margin = new Thickness(25, -8, 25, 0),
                IsVisible = true
            };
            Grid.SetRow(InRangeLine, 1);
            Grid.SetColumn(InRangeLine, 0);
            InRangeLine.SetBinding(VisualElement.BackgroundColorProperty, new Binding("InRangeLineColor", converter: styleConverter));
            tabsGrid.Children.Add(InRangeLine);

            // The caption is read once from the localized resources when the page is built, so a
            // culture change later does not update it.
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

            // The whole scan strip (status text, spinner and restart link) is shown or hidden with
            // ScanframeVisible.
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
            // The path keeps the leading underscore, so the view model property must be named the
            // same way.
            scanLabel.SetBinding(Label.TextProperty, "_BT_ScanText");
            scanLabel.SetBinding(VisualElement.IsVisibleProperty, "IsBTScanLabelVisible");
            scanStack.Children.Add(scanLabel);

            var spinner = new ActivityIndicator { HorizontalOptions = LayoutOptions.Start };
            // Binding both IsRunning and IsVisible to the same flag hides the spinner completely
            // whenever it is stopped.
            spinner.SetBinding(ActivityIndicator.IsRunningProperty, "IsSpinngEnable");
            spinner.SetBinding(VisualElement.IsVisibleProperty, "IsSpinngEnable");
            scanStack.Children.Add(spinner);

            // EndAndExpand pushes the restart link to the right end of the 20-unit strip, after
            // the status text and spinner.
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
            // A ListView shows HeaderTemplate only when Header is not null. The empty-string
            // Header makes the template render, with that string as its binding context.
            DownloadedList = new ListView
            {
                SeparatorVisibility = SeparatorVisibility.None,
                HasUnevenRows = true,
                Margin = new Thickness(10, 0, 10, 0),
                Header = "",
                Footer = ""
            };
            // Visibility binds to a view model property named like this field. The two lists are
            // switched by the view model rather than by the page.
            DownloadedList.SetBinding(VisualElement.IsVisibleProperty, "DownloadedList");
            DownloadedList.SetBinding(ListView.ItemsSourceProperty, "GoReaderDownloaded");
            DownloadedList.SetAppThemeColor(VisualElement.BackgroundColorProperty, (Color)FindResource("AppBackgroundColor"), (Color)FindResource("BoxBackgroundForDark"));
            // This attached property runs SelectedCommand when a row is tapped.
            DownloadedList.SetBinding(ItemTappedCommandListView.ItemTappedCommandProperty, "SelectedCommand");
            // The template gets its factory through the IDataTemplate interface. Each time the
            // list needs a header view, LoadDataTemplate on the loader runs and returns a new
            // view.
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

            // The -6 top margin pulls the in-range list up against whatever sits above it.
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
            // Rows come from ScannedBluetooths, and a tap runs SelectedInRangeCommand.
            InRangeList.SetBinding(VisualElement.IsVisibleProperty, "InRangeList");
            InRangeList.SetBinding(ListView.ItemsSourceProperty, "ScannedBluetooths");
            InRangeList.SetAppThemeColor(VisualElement.BackgroundColorProperty, (Color)FindResource("AppBackgroundColor"), (Color)FindResource("BoxBackgroundForDark"));
            InRangeList.SetBinding(ItemTappedCommandListView.ItemTappedCommandProperty, "SelectedInRangeCommand");
            // Wired the same way as the downloaded list, but the loaders build the header and rows
            // in code instead of reading resources.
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

            // Content is assigned once, after the whole tree is built, so the page is never shown
            // partly assembled.
            Content = mainStack;
        }

        private object FindRequiredResource(string key)
        {
            // Looks in the page's own resources first, then the application's; a key in neither
            // throws from the application dictionary, so every key used in the layout must exist
            // in one of them.
            return Resources.TryGetValue(key, out var value) ? value : Application.Current.Resources[key];
        }

        /// <summary>
        /// The image name goes through the ImgExt markup extension. ProvideValue gets a null
        /// service provider, so the extension must work without one.
        /// </summary>
        private static ImageSource LoadImage(string name)
        {
            return new ImgExt { Source = name }.ProvideValue(null);
        }

        /// <summary>
        /// Both arguments are built before the switch runs, so the value not chosen is simply
        /// discarded.
        /// </summary>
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

        /// <summary>
        /// Idioms such as Desktop, TV or Watch fall to default(T), which is 0 for the font sizes
        /// that use this helper.
        /// </summary>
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

		// Row template of the reading list: serial number, shipment id, the T/P/H values and the
		// battery icon.
		private ViewCell LoadReadingTemplate()
		{
			// RowSpacing of 1 adds a gap between the 85-unit content row and the 1-unit divider
			// row. Each cell is 85 + 1 + 1 = 87 units tall.
			var grid = new Grid
			{
				Padding = new Thickness(0),
				Margin = new Thickness(0),
				RowSpacing = 1
			};
			// Light theme uses the AppBackgroundColor resource and dark theme uses light gray.
			// That colour shows through the 1-unit row gap and the 1-unit bottom row as a
			// separator line.
			grid.SetAppThemeColor(VisualElement.BackgroundColorProperty, (Color)FindResource("AppBackgroundColor"), Color.LightGray);
			// Matches the frame's HeightRequest of 85, so the frame fills the row.
			grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(85) });
			// This 1-unit row stays empty and acts as the divider between cells.
			grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

			var frame = new Frame
			{
				HeightRequest = 85,
				CornerRadius = 0,
				Padding = new Thickness(1),
				Margin = new Thickness(0)
			};
			Grid.SetColumn(frame, 0);
			Grid.SetRow(frame, 0);
			// The frame's 1-unit padding lets a thin border of the grid colour show around the
			// white or dark box.
			frame.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.White, (Color)FindResource("BoxBackgroundForDark"));

			// 80 units high with 15 units of padding at the top and bottom, which leaves 50 units
			// for the labels and value lines.
			var rowLayout = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Spacing = 5,
				HeightRequest = 80,
				Padding = new Thickness(0, 15, 5, 15)
			};

			// The serial column is 100 wide on Android, 87 on iOS phones and 115 on iOS tablets.
			// Elsewhere it is -1 and sizes to its text.
			var serialLabel = new Label
			{
				WidthRequest = PlatformWidth(100, 87, 115),
				VerticalOptions = LayoutOptions.Center
			};
			serialLabel.SetBinding(Label.TextProperty, "SerialNo");
			serialLabel.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
			// Font size is bound to a FontSize property on each item, so every label in the row
			// scales together.
			serialLabel.SetBinding(Label.FontSizeProperty, "FontSize");
			rowLayout.Children.Add(serialLabel);

			// The shipment column is 150, 130 or 135 wide on the same platforms, with a 3-unit
			// left margin so it does not touch the serial column.
			var shipmentLabel = new Label
			{
				WidthRequest = PlatformWidth(150, 130, 135),
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalOptions = LayoutOptions.Center,
				Margin = new Thickness(3, 0, 0, 0)
			};
			shipmentLabel.SetBinding(Label.TextProperty, "ShipmentID");
			shipmentLabel.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
			shipmentLabel.SetBinding(Label.FontSizeProperty, "FontSize");
			rowLayout.Children.Add(shipmentLabel);

			var valuesLayout = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				Spacing = 2
			};
			// The three lines bind to the T, P and H properties of the row's item. A missing
			// property leaves that value blank.
			valuesLayout.Children.Add(CreateValueRow("T:", "T"));
			valuesLayout.Children.Add(CreateValueRow("P:", "P"));
			valuesLayout.Children.Add(CreateValueRow("H:", "H"));
			rowLayout.Children.Add(valuesLayout);

			// Fixed 22-unit width; AspectFit keeps the battery icon's shape whatever its source
			// size.
			var batteryImage = new Image { WidthRequest = 22, Aspect = Aspect.AspectFit, VerticalOptions = LayoutOptions.Center };
			batteryImage.SetBinding(Image.SourceProperty, "BatteryImage");
			rowLayout.Children.Add(batteryImage);

			frame.Content = rowLayout;
			grid.Children.Add(frame);

			// A ListView item template must produce a Cell, so the grid is wrapped in a ViewCell.
			// The list's HasUnevenRows lets the 87-unit height take effect.
			return new ViewCell { View = grid };
		}

		/// <summary>
		/// Builds one "caption: value" line. The caption text is fixed, and the value is bound to
		/// the given path on the reading.
		/// </summary>
		private StackLayout CreateValueRow(string caption, string path)
		{
			// The 10-unit left margin indents each value line from the shipment column.
			var row = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Spacing = 1,
				Margin = new Thickness(10, 0, 0, 0)
			};

			var captionLabel = new Label
			{
				Text = caption,
				TextColor = (Color)FindResource("BlueColor")
			};
			captionLabel.SetBinding(Label.FontSizeProperty, "FontSize");
			// The style is assigned after TextColor. Values set directly on the label override
			// style setters, so the blue caption colour and the bound font size stay in effect.
			captionLabel.Style = (Style)FindResource("SecundaryLableForEntryBox");
			row.Children.Add(captionLabel);

			var valueLabel = new Label
			{
				Margin = new Thickness(5, 0, 0, 0)
			};
			valueLabel.SetBinding(Label.TextProperty, path);
			valueLabel.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
			valueLabel.SetBinding(Label.FontSizeProperty, "FontSize");
			valueLabel.Style = (Style)FindResource("SecundaryLableForEntryBox");
			row.Children.Add(valueLabel);

			return row;
		}

		/// <summary>
		/// Returns -1 on any platform other than Android or iOS. In Xamarin.Forms a WidthRequest of
		/// -1 means no request, so the label sizes to its content.
		/// </summary>
		private static double PlatformWidth(double android, double iosPhone, double iosTablet)
		{
			// Evaluated each time a row is built, so the width always reflects the current
			// platform and idiom.
			if (Device.RuntimePlatform == Device.Android)
				return android;
			if (Device.RuntimePlatform == Device.iOS)
				return Device.Idiom == TargetIdiom.Tablet ? iosTablet : iosPhone;
			return -1;
		}

		/// <summary>
		/// Looks the key up in the page's own resources first, then in the application's. If
		/// neither holds it, the result is null, and the casts to Color or Style at the call sites
		/// then throw.
		/// </summary>
		private object FindResource(string key)
		{
			object value;
			if (Resources != null && Resources.TryGetValue(key, out value))
				return value;
			Application.Current.Resources.TryGetValue(key, out value);
			return value;
		}

        /// <summary>
        /// Builds the in-range list's header: a rounded frame with localized column titles for
        /// serial number, shipment and values.
        /// </summary>
        private sealed class InRangeHeaderLoader
        {
            internal object[] parentValues;
            internal GoReaderView root;

            internal object LoadDataTemplate()
            {
                var frame = new Frame
                {
                    CornerRadius = 8f,
                    Padding = new Thickness(10d, 10d, 5d, 10d),
                    Margin = new Thickness(0d)
                };
                // Background follows the app theme: BlueColor in light mode, BlackColor in dark.
                // Both keys must exist in application resources or the cast and lookup throw.
                frame.SetAppThemeColor(VisualElement.BackgroundColorProperty,
                    (Color)Application.Current.Resources["BlueColor"],
                    (Color)Application.Current.Resources["BlackColor"]);
                // The border is light gray in the light theme and white in the dark theme.
                frame.SetAppThemeColor(Frame.BorderColorProperty, Color.LightGray, Color.White);

                // Fixed 20-unit height; larger font scaling can clip the labels.
                var stack = new StackLayout
                {
                    HeightRequest = 20d,
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 15d,
                    BackgroundColor = Color.Transparent,
                    Padding = new Thickness(0d)
                };

                // Header text stays white in both themes, so both background colours must contrast
                // with white.
                var serialLabel = new Label
                {
                    WidthRequest = PlatformWidth(70d, 70d, 125d),
                    Text = go_nfc_bt.Resx.Resources.SerialNo,
                    TextColor = Color.White,
                    HorizontalTextAlignment = TextAlignment.Start
                };
                // The serial title is 70 wide on Android and iOS phones and 125 on iOS tablets.
                stack.Children.Add(serialLabel);

                var shipmentLabel = new Label
                {
                    WidthRequest = PlatformWidth(130d, 130d, 165d),
                    Text = go_nfc_bt.Resx.Resources.ShipmentName,
                    TextColor = Color.White,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                // The shipment title is 130 wide, or 165 on iOS tablets, centered over its column.
                stack.Children.Add(shipmentLabel);

                var valuesLabel = new Label
                {
                    WidthRequest = PlatformWidth(100d, 80d, 120d),
                    Text = go_nfc_bt.Resx.Resources.Values,
                    TextColor = Color.White,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                // The values title is 100 wide on Android, 80 on iOS phones and 120 on iOS
                // tablets.
                stack.Children.Add(valuesLabel);

                // Fourth, textless column; its text is the empty string, so it adds one more
                // 15-unit gap after the values column.
                var emptyLabel = new Label
                {
                    Text = "",
                    TextColor = Color.White
                };
                stack.Children.Add(emptyLabel);

                frame.Content = stack;
                return frame;
            }

            /// <summary>
            /// Android ignores idiom, so an Android tablet gets the same width as an Android phone.
            /// </summary>
            private static double PlatformWidth(double android, double phone, double tablet)
            {
                // The page-level PlatformWidth treats every non-tablet iOS idiom as a phone. This
                // one only matches phone and tablet exactly.
                if (Device.RuntimePlatform == Device.Android)
                    return android;
                if (Device.RuntimePlatform == Device.iOS)
                {
                    if (Device.Idiom == TargetIdiom.Phone)
                        return phone;
                    if (Device.Idiom == TargetIdiom.Tablet)
                        return tablet;
                }
                // Any platform other than Android, and any iOS idiom other than phone or tablet,
                // gets -1, which is the Xamarin.Forms default meaning no width request, so the
                // label sizes to its text.
                return -1d;
            }
        }

        // Controls that SetContent creates in code. The XAML keeps no x:Name, so XamlG declares none.
        private ListView DownloadedList, InRangeList;
        /// <summary>
        /// Declared as Button but assigned CustomButton instances in SetContent. Only Button
        /// members are used through these fields.
        /// </summary>
        private Button InRangeBtn, PreviouslyDownloadedBtn;
        private BoxView InRangeLine, PreviouslyDownloadedLine;

        // Loaders in the shape SetContent uses (parentValues, root, LoadDataTemplate). The downloaded
        // list takes the XAML templates from the page resources; the in-range list takes
        // InRangeHeaderLoader above and LoadReadingTemplate.
        private sealed class DownloadedHeaderLoader
        {
            /// <summary>
            /// Filled by SetContent with the template, list, stack, main stack and page.
            /// LoadDataTemplate uses only root.
            /// </summary>
            internal object[] parentValues;
            internal GoReaderView root;
            /// <summary>
            /// Creates a new header from the resource template on each call. If the key is missing,
            /// FindResource returns null and CreateContent throws.
            /// </summary>
            internal object LoadDataTemplate() => ((DataTemplate)root.FindResource("DownloadedHeaderTemplate")).CreateContent();
        }

        private sealed class DownloadedItemLoader
        {
            internal object[] parentValues;
            internal GoReaderView root;
            /// <summary>
            /// Same pattern for rows. The resource must be a plain DataTemplate, because the cast
            /// fails for any other type.
            /// </summary>
            internal object LoadDataTemplate() => ((DataTemplate)root.FindResource("DownloadedItemTemplate")).CreateContent();
        }

        private sealed class InRangeItemLoader
        {
            internal object[] parentValues;
            internal GoReaderView root;
            /// <summary>
            /// Each in-range row gets a new ViewCell from LoadReadingTemplate, so rows share no
            /// controls.
            /// </summary>
            internal object LoadDataTemplate() => root.LoadReadingTemplate();
        }
    }
}
