// Stand-in for Xamarin.Forms.DataGrid (not served here): a grid built from plain Forms views. A
// header row of column titles sits above a ListView whose rows show, per column, the item's
// property named by PropertyName; selecting a row raises ItemSelected.
using System;
using System.Collections;
using System.Collections.ObjectModel;

namespace Xamarin.Forms.DataGrid
{
    public static class DataGridComponent
    {
        /// <summary>Nothing to set up: the grid is made of Forms views only.</summary>
        public static void Init() { }
    }

    public class DataGridColumn
    {
        public string Title { get; set; }
        public string PropertyName { get; set; }
        public GridLength Width { get; set; } = GridLength.Star;
    }

    public class DataGrid : Grid
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(DataGrid), null,
                propertyChanged: (b, o, n) => ((DataGrid)b).rows.ItemsSource = (IEnumerable)n);

        readonly Grid header = new Grid { ColumnSpacing = 0 };
        readonly ListView rows = new ListView { HasUnevenRows = false };

        public DataGrid()
        {
            RowSpacing = 0;
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            Children.Add(header, 0, 0);
            Children.Add(rows, 0, 1);
            Columns.CollectionChanged += (s, e) => BuildHeader();
            rows.ItemTemplate = new DataTemplate(BuildRow);
            rows.ItemSelected += (s, e) =>
            {
                if (SelectionEnabled)
                    ItemSelected?.Invoke(this, e);
            };
        }

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public ObservableCollection<DataGridColumn> Columns { get; } = new ObservableCollection<DataGridColumn>();

        public int RowHeight
        {
            get => rows.RowHeight;
            set => rows.RowHeight = value;
        }

        /// <summary>
        /// BorderColor and ActiveRowColor are only stored, so no border is drawn and the selected
        /// row keeps the ListView's own highlight, unlike Xamarin.Forms.DataGrid, which paints
        /// both.
        /// </summary>
        public Color BorderColor { get; set; }
        public Color ActiveRowColor { get; set; }

        public Color HeaderBackground
        {
            get => header.BackgroundColor;
            set => header.BackgroundColor = value;
        }

        public bool SelectionEnabled { get; set; } = true;

        public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;

        void BuildHeader()
        {
            header.Children.Clear();
            header.ColumnDefinitions.Clear();
            for (int i = 0; i < Columns.Count; i++)
            {
                header.ColumnDefinitions.Add(new ColumnDefinition { Width = Columns[i].Width });
                header.Children.Add(new Label { Text = Columns[i].Title, FontAttributes = FontAttributes.Bold }, i, 0);
            }
        }

        object BuildRow()
        {
            var cells = new Grid { ColumnSpacing = 0 };
            for (int i = 0; i < Columns.Count; i++)
            {
                cells.ColumnDefinitions.Add(new ColumnDefinition { Width = Columns[i].Width });
                var cell = new Label();
                cell.SetBinding(Label.TextProperty, Columns[i].PropertyName);
                cells.Children.Add(cell, i, 0);
            }
            return new ViewCell { View = cells };
        }
    }
}
