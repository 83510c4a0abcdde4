using Xamarin.Forms;

namespace go_nfc_bt.Views.GoReader
{
    public partial class GoReaderView : ContentPage
    {
        private sealed class HeaderTemplate
        {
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
                stack.Children.Add(serialLabel);

                var shipmentLabel = new Label
                {
                    WidthRequest = PlatformWidth(130d, 130d, 165d),
                    Text = go_nfc_bt.Resx.Resources.ShipmentName,
                    TextColor = Color.White,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                stack.Children.Add(shipmentLabel);

                var valuesLabel = new Label
                {
                    WidthRequest = PlatformWidth(100d, 80d, 120d),
                    Text = go_nfc_bt.Resx.Resources.Values,
                    TextColor = Color.White,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center
                };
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
    }
}
