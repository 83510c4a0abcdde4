using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Cargo.MELMENO.Services;
using Cargo.MELMENO.Services.Logs;
using go_nfc_bt.ViewModels.GoReader;
using Cargo.MELMENO.Extension;
using go_nfc;

namespace go_nfc_bt.Views.GoReader
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class GoReaderView : ContentPage
	{
		// Row template of the reading list: serial number, shipment id and the T/P/H values.
		private ViewCell LoadReadingTemplate()
		{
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

			var rowLayout = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Spacing = 5,
				HeightRequest = 80,
				Padding = new Thickness(0, 15, 5, 15)
			};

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
			valuesLayout.Children.Add(CreateValueRow("T:", "T"));
			valuesLayout.Children.Add(CreateValueRow("P:", "P"));
			valuesLayout.Children.Add(CreateValueRow("H:", "H"));
			rowLayout.Children.Add(valuesLayout);

			frame.Content = rowLayout;
			grid.Children.Add(frame);

			return new ViewCell { View = grid };
		}

		/// <summary>
		/// Builds one "caption: value" line. The caption text is fixed, and the value is bound to
		/// the given path on the reading.
		/// </summary>
		private StackLayout CreateValueRow(string caption, string path)
		{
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
	}
}
