/*
 * Wraps the injected master view model, exposing it for binding, and starts at the GoReader page
 * when initialized.
 */
using System.Threading.Tasks;

namespace go_nfc_bt.ViewModels
{
    public class MainViewModel : Cargo.MELMENO.Core.ViewModel.ViewModelBase
    {
        #region Attributes

        MainViewMasterViewModel _masterViewModel;

        #endregion

        #region Constructor

        public MainViewModel(MainViewMasterViewModel masterViewModel)
        {
            MasterViewModel = masterViewModel;
        }

        #endregion

        #region Properties

        public MainViewMasterViewModel MasterViewModel
        {
            get
            {
                return _masterViewModel;
            }
            set
            {
                // SetProperty raises change notification, so bindings to the master view model
                // refresh.
                SetProperty(ref _masterViewModel, value);
            }
        }

        #endregion

        #region Overridden Methods

        public override Task InitializeAsync(object navigationData)
        {
            // WhenAll over the single navigation task completes exactly when that navigation does.
            return Task.WhenAll(NavigationService.NavigateToAsync<GoReaderViewModel>());
        }

        #endregion
    }
}
