// Stand-in for Syncfusion's SfTabView (a paid package, not available here), as plain Forms views:
// a row of header buttons, one per SfTabItem and titled with it, above the selected item's
// Content. Tapping a header shows that item's content; the first item is shown at the start.
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.XForms.TabView
{
    public class SfTabItem : BindableObject
    {
        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create(nameof(Title), typeof(string), typeof(SfTabItem), null);

        public static readonly BindableProperty TitleFontColorProperty =
            BindableProperty.Create(nameof(TitleFontColor), typeof(Color), typeof(SfTabItem), Color.Default);

        public static readonly BindableProperty ContentProperty =
            BindableProperty.Create(nameof(Content), typeof(View), typeof(SfTabItem), null);

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public Color TitleFontColor
        {
            get => (Color)GetValue(TitleFontColorProperty);
            set => SetValue(TitleFontColorProperty, value);
        }

        public View Content
        {
            get => (View)GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }
    }

    [ContentProperty(nameof(Items))]
    public class SfTabView : ContentView
    {
        readonly StackLayout headers = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0 };
        readonly ContentView body = new ContentView { VerticalOptions = LayoutOptions.FillAndExpand };
        int selected;

        public SfTabView()
        {
            Items.CollectionChanged += (s, e) => Rebuild();
            Content = new StackLayout { Spacing = 0, Children = { headers, body } };
        }

        public ObservableCollection<SfTabItem> Items { get; } = new ObservableCollection<SfTabItem>();

        /// <summary>
        /// VisibleHeaderCount is stored but never read, so every item gets a header button sharing
        /// the width; Syncfusion's tab view shows only that many headers at a time.
        /// </summary>
        public int VisibleHeaderCount { get; set; }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            foreach (var item in Items)
                SetInheritedBindingContext(item, BindingContext);
        }

        void Rebuild()
        {
            headers.Children.Clear();
            foreach (var item in Items.ToList())
            {
                SetInheritedBindingContext(item, BindingContext);
                var header = new Button { HorizontalOptions = LayoutOptions.FillAndExpand };
                header.SetBinding(Button.TextProperty, new Binding(nameof(SfTabItem.Title), source: item));
                header.SetBinding(Button.TextColorProperty, new Binding(nameof(SfTabItem.TitleFontColor), source: item));
                header.Clicked += (s, e) => Select(Items.IndexOf(item));
                // XAML may fill an item's Content after adding the item.
                item.PropertyChanged -= OnItemChanged;
                item.PropertyChanged += OnItemChanged;
                headers.Children.Add(header);
            }
            Select(selected < Items.Count ? selected : 0);
        }

        void OnItemChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(SfTabItem.Content))
                Select(selected);
        }

        void Select(int index)
        {
            selected = index;
            body.Content = index >= 0 && index < Items.Count ? Items[index].Content : null;
        }
    }
}
