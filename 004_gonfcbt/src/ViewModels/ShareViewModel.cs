using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Cargo.MELMENO.Core.ViewModel;
using Cargo.MELMENO.Model.Response;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace go_nfc_bt.ViewModels
{
    /// <summary>
    /// The share popup of a device's results: upload, CSV, PDF, XLSX and diagnostics. Opened with
    /// the device id as navigation data.
    /// </summary>
    public class ShareViewModel : ViewModelBase
    {
        int deviceId;
        UserSiteResponse _selectedSite;
        ObservableCollection<UserSiteResponse> _sitelist = new ObservableCollection<UserSiteResponse>();

        public override Task InitializeAsync(object navigationData)
        {
            deviceId = (int)navigationData;
            return Task.FromResult(true);
        }

        public ObservableCollection<UserSiteResponse> Sitelist
        {
            get => _sitelist;
            set => SetProperty(ref _sitelist, value);
        }

        public UserSiteResponse SelectedSite
        {
            get => _selectedSite;
            set => SetProperty(ref _selectedSite, value);
        }

        public ICommand UploadCommad { get; }
        public ICommand ShareCSVCommad { get; }
        public ICommand SharePDFCommad { get; }
        public ICommand ShareELSXCommad { get; }
        public ICommand DiagnosticsCommad { get; }

        public ICommand ClosePopupCommand => new Command(async () =>
        {
            await PopupNavigation.Instance.PopAsync(true);
        });
    }
}
