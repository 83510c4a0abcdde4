/*
 * Holds the single Device handed over through navigation for a detail view and provides a command
 * that returns to the device list.
 */
using Cargo.MELMENO.Core.ViewModel;
using Cargo.MELMENO.Model;
using Cargo.MELMENO.Model.Enum;
using Cargo.MELMENO.Model.GoReader;
using Cargo.MELMENO.Model.SqliteEntities;
using Cargo.MELMENO.Services.Interface;
using Cargo.MELMENO.Setting;
using Plugin.NFC;
using Rg.Plugins.Popup.Services;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Device = Cargo.MELMENO.Model.SqliteEntities.Device;

namespace go_nfc_bt.ViewModels
{
    public class DeviceDetailViewModel : ViewModelBase
    {
        private readonly ILocalDBService _localDBSvc;
        public DeviceDetailViewModel(ILocalDBService localDBSvc)
        {
            _localDBSvc = localDBSvc;
        }

        public override Task InitializeAsync(object navigationData)
        {
            // Runs on a thread-pool task. If navigationData is not a Device, `as` yields null and
            // Device becomes null. The change is raised by hand because Device is an auto-property
            // with no notification of its own.
            return Task.Run(() =>
            {
                Device = navigationData as Device;
                OnPropertyChanged(nameof(Device));
            });
        }
        
        public Device Device { get; set; }

        public ICommand GoList => new Command(async () =>
        {
            await NavigationService.NavigateToAsync<DeviceListViewModel>();
        });
    }
}
