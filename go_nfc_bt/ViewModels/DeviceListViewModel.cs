/*
 * Reads every Device row from the local database on a background task and publishes the result as
 * DeviceList. Selecting a row opens the tabbed view and passes the chosen device's Id as
 * navigation data.
 */
using Cargo.MELMENO.Core.ViewModel;
using Cargo.MELMENO.Model.SqliteEntities;
using Cargo.MELMENO.Services.Interface;
using MvvmHelpers;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Device = Cargo.MELMENO.Model.SqliteEntities.Device;

namespace go_nfc_bt.ViewModels
{
    public class DeviceListViewModel : ViewModelBase
    {
        private readonly ILocalDBService _localDBSvc;

        public List<Device> DeviceList { get; private set; }

        public DeviceListViewModel(ILocalDBService localDBSvc)
        {
            _localDBSvc = localDBSvc;
        }

        /// <summary>
        /// The query runs inside Task.Run, so DeviceList is assigned off the UI thread.
        /// </summary>
        public override Task InitializeAsync(object navigationData)
        {
            return Task.Run(async () =>
            {
                DeviceList = await _localDBSvc.QueryAsync<Device>();
                // The property setter raises nothing, so bindings learn of the new list only
                // through this call.
                OnPropertyChanged(nameof(DeviceList));
            });
        }

        /// <summary>
        /// Each read of this property builds a new Command instance.
        /// </summary>
        public ICommand DeviceSelected =>
            new Command(async (args) =>
            {
                // Expects the list's selection event arguments, with a Device as the selected
                // item.
                var item = (args as SelectedItemChangedEventArgs).SelectedItem as Device;
                await NavigationService.NavigateToAsync<TabbedViewModel>(item.Id);
            });
    }
}
