// Stand-in for Syncfusion's SfComboBox (a paid package, not available here): a plain Forms view.
// The items of DataSource are listed as rows showing DisplayMemberPath; picking a row, or setting
// SelectedItem, raises SelectionChanged with the item as Value.
using System;
using System.Collections;
using Xamarin.Forms;

namespace Syncfusion.XForms.ComboBox
{
    public enum ComboBoxMode { SuggestAppend }

    public enum SuggestionBoxPlacement { Auto }

    public class SelectionChangedEventArgs : EventArgs
    {
        public object Value { get; set; }
    }

    public class SfComboBox : ContentView
    {
        public static readonly BindableProperty DataSourceProperty =
            BindableProperty.Create(nameof(DataSource), typeof(IEnumerable), typeof(SfComboBox), null,
                propertyChanged: (b, o, n) => ((SfComboBox)b).list.ItemsSource = (IEnumerable)n);

        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SfComboBox), null, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((SfComboBox)b).OnSelected(n));

        readonly ListView list = new ListView();

        public SfComboBox()
        {
            list.ItemTemplate = new DataTemplate(() =>
            {
                var text = new Label { TextColor = TextColor };
                text.SetBinding(Label.TextProperty, string.IsNullOrEmpty(DisplayMemberPath) ? "." : DisplayMemberPath);
                return new ViewCell { View = text };
            });
            list.ItemSelected += (s, e) => SelectedItem = e.SelectedItem;
            Content = list;
        }

        public IEnumerable DataSource
        {
            get => (IEnumerable)GetValue(DataSourceProperty);
            set => SetValue(DataSourceProperty, value);
        }

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public string DisplayMemberPath { get; set; }

        public Color TextColor { get; set; } = Color.Default;
        /// <summary>
        /// ShowClearButton, IsEditableMode, AllowFiltering, ComboBoxMode, SuggestionBoxPlacement
        /// and IsSelectedItemsVisibleInDropDown are only stored; unlike Syncfusion's combo box,
        /// this stub shows no text box, filtering or suggestions.
        /// </summary>
        public bool ShowClearButton { get; set; }
        public bool IsEditableMode { get; set; }
        public bool AllowFiltering { get; set; }
        public ComboBoxMode ComboBoxMode { get; set; }
        public SuggestionBoxPlacement SuggestionBoxPlacement { get; set; }
        public bool IsSelectedItemsVisibleInDropDown { get; set; }

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        void OnSelected(object item)
        {
            list.SelectedItem = item;
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs { Value = item });
        }
    }
}
