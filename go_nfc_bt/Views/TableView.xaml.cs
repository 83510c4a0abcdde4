/*
 * Builds a page whose list rows are created in code. The constructor gives the list a DataTemplate
 * backed by RowTemplate.LoadDataTemplate, and each call makes a framed two-column cell bound to
 * TS_Local and Temp_Format. Styles and colours are looked up in the list's resources, then the
 * page's, then the application's.
 */
namespace go_nfc_bt.Views {
    using Xamarin.Forms;

    public partial class TableView : ContentPage {

        public TableView() {
            InitializeComponent();
            // The XAML row is an empty frame; RowTemplate draws the rows.
            TableListView.ItemTemplate = new DataTemplate(new RowTemplate { parentValues = new object[] { TableListView, this } }.LoadDataTemplate);
        }

        private sealed partial class RowTemplate {

            /// <summary>
            /// Searched in order by FindResource. If it is null, only application resources are
            /// consulted.
            /// </summary>
            internal object[] parentValues;

            /// <summary>
            /// The DataTemplate calls this to build a cell, so each cell gets its own labels, grid
            /// and frame rather than shared instances.
            /// </summary>
            internal object LoadDataTemplate() {
                var timeLabel = new Label {
                    FontSize = RowFontSize(),
                    VerticalOptions = LayoutOptions.Center,
                    Style = FindResource("SecundaryLable") as Style,
                };
                timeLabel.SetBinding(Label.TextProperty, "TS_Local");

                var temperatureLabel = new Label {
                    FontSize = RowFontSize(),
                    VerticalOptions = LayoutOptions.Center,
                    Style = FindResource("SecundaryLable") as Style,
                };
                temperatureLabel.SetBinding(Label.TextProperty, "Temp_Format");
                // Column 1 is auto-sized so the temperature keeps its natural width. The time
                // label takes the remaining star space.
                Grid.SetColumn(temperatureLabel, 1);

                var grid = new Grid {
                    Padding = new Thickness(5),
                    ColumnDefinitions = new ColumnDefinitionCollection {
                        new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) },
                        new ColumnDefinition { Width = GridLength.Auto },
                    },
                };
                grid.Children.Add(timeLabel);
                grid.Children.Add(temperatureLabel);

                var frame = new Frame {
                    CornerRadius = 8f,
                    BorderColor = Color.LightGray,
                    Padding = new Thickness(10),
                    Margin = new Thickness(0, 5, 0, 5),
                    Content = grid,
                };
                var dark = FindResource("BoxBackgroundForDark");
                // The dark colour applies only when the resource is a Color. A missing or
                // differently typed resource falls back to Color.Default.
                frame.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.White, dark is Color darkColor ? darkColor : Color.Default);

                return new ViewCell { View = frame };
            }

            private static double RowFontSize() {
                // Only iOS tablets get 18; every other platform and idiom, Android tablets
                // included, gets 14.
                return Device.RuntimePlatform == Device.iOS && Device.Idiom == TargetIdiom.Tablet ? 18 : 14;
            }

            private object FindResource(string key) {
                if (parentValues != null) {
                    foreach (var parent in parentValues) {
                        // The first parent holding the key wins, so the list's resources override
                        // the page's.
                        if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
                            return value;
                    }
                }
                if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var appValue))
                    return appValue;
                return null;
            }
        }
    }
}
