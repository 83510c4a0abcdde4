using System.Windows.Input;
using Xamarin.Forms;

namespace go_nfc_bt.Extension
{
    /// <summary>
    /// Attached command of a ListView: a tapped row runs the command with the row's item as
    /// parameter, then the selection is cleared so the same row can be tapped again.
    /// </summary>
    public static class ItemTappedCommandListView
    {
        public static readonly BindableProperty ItemTappedCommandProperty =
            BindableProperty.CreateAttached("ItemTappedCommand", typeof(ICommand), typeof(ItemTappedCommandListView), null, propertyChanged: OnItemTappedCommandChanged);

        public static ICommand GetItemTappedCommand(BindableObject bindable)
        {
            return (ICommand)bindable.GetValue(ItemTappedCommandProperty);
        }

        public static void SetItemTappedCommand(BindableObject bindable, ICommand value)
        {
            bindable.SetValue(ItemTappedCommandProperty, value);
        }

        private static void OnItemTappedCommandChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is ListView listView)
            {
                listView.ItemTapped -= OnItemTapped;
                if (newValue != null)
                    listView.ItemTapped += OnItemTapped;
            }
        }

        private static void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            var listView = (ListView)sender;
            var command = GetItemTappedCommand(listView);
            if (command != null && command.CanExecute(e.Item))
                command.Execute(e.Item);
            listView.SelectedItem = null;
        }
    }
}
