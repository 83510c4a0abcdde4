using go_nfc_bt.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace go_nfc_bt.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TabbedView : TabbedPage
    {
        public TabbedView()
        {
            InitializeComponent();
            // This page is the current view while the graph tab shows, so GraphViewModel's
            // FindByName("Chart") looks here.
            NameScope.GetNameScope(this).RegisterName("Chart", Graph.FindByName("Chart"));
        }

        protected override async void OnCurrentPageChanged()
        {
            base.OnCurrentPageChanged();
            if (BindingContext is TabbedViewModel viewModel)
                await viewModel.TabChangedAsync(CurrentPage.BindingContext);
        }

        // The phone's back key does what the back button of every tab does.
        protected override bool OnBackButtonPressed()
        {
            if (!(BindingContext is TabbedViewModel viewModel))
                return base.OnBackButtonPressed();
            viewModel.SummaryVM.BackCommand.Execute(null);
            return true;
        }
    }
}
