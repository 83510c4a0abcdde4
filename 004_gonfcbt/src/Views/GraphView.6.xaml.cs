namespace go_nfc_bt.Views {
    using Xamarin.Forms;
    using go_nfc_bt.Resx;

    public partial class GraphView : ContentPage {

        private sealed partial class HumidityTemplate {

            /// <summary>
            /// One shade is shared by the outer and inner layouts so the header reads as a single
            /// dark block.
            /// </summary>
            private static readonly Color HeaderBackground = Color.FromRgb(64, 64, 65);

            /// <summary>
            /// Builds the header: caption, separator, then timestamp and temperature stacked with
            /// no spacing.
            /// </summary>
            internal object LoadDataTemplate() {
                var titleLabel = new Label {
                    Text = Resources.Humidity,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    TextColor = Color.White,
                    FontAttributes = FontAttributes.Bold,
                    FontFamily = "Helvetica",
                    Margin = new Thickness(0)
                };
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
                Grid.SetRow(separator, 1);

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
                ApplyFontSize(timestampLabel);
                // On WPF the timestamp gets a 3-unit left inset and the temperature below gets a
                // matching right inset; other platforms use no margin and rely on the 3-unit
                // padding of valuesLayout.
                timestampLabel.Margin = Device.RuntimePlatform == Device.WPF ? new Thickness(3, 0, 0, 0) : new Thickness(0);

                var temperatureLabel = new Label {
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    TextColor = Color.White,
                    FontAttributes = FontAttributes.Bold,
                    FontFamily = "Helvetica"
                };
                temperatureLabel.SetBinding(Label.TextProperty, "Temp_Format");
                temperatureLabel.Margin = Device.RuntimePlatform == Device.WPF ? new Thickness(0, 0, 3, 0) : new Thickness(0);
                ApplyFontSize(temperatureLabel);

                var valuesLayout = new StackLayout {
                    Orientation = StackOrientation.Vertical,
                    VerticalOptions = LayoutOptions.Center,
                    BackgroundColor = HeaderBackground,
                    Spacing = 0,
                    Padding = new Thickness(3),
                    Margin = new Thickness(0)
                };
                valuesLayout.Children.Add(timestampLabel);
                valuesLayout.Children.Add(temperatureLabel);

                var rootLayout = new StackLayout {
                    BackgroundColor = HeaderBackground
                };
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
                if (Device.RuntimePlatform == Device.Android) {
                    label.FontSize = 12;
                }
                else if (Device.RuntimePlatform == Device.iOS) {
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
