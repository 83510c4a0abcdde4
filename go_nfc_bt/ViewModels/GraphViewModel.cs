/*
 * Drives a landscape chart screen for one device read and lets the user go back or share the
 * chart. InitializeAsync unpacks the navigation tuple (device id, read id, serial number) only on
 * its first call and creates the chart model. It then switches to landscape on every call.
 * AllTemperatureChanged receives temperature lists and hands them to the chart model, and IsBT
 * decides whether the extra series and their Y axis are shown. ViewModelClear and the share
 * command return the screen to portrait.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using go_nfc_bt.Views;
using Rg.Plugins.Popup.Services;
using System.Linq;
using Cargo.MELMENO.Core.ViewModel;
using Cargo.MELMENO.Services.Interface;
using Cargo.MELMENO.Model;
using Cargo.MELMENO.Model.Enum;
using Syncfusion.SfChart.XForms;
using System.IO;
using Cargo.MELMENO.Setting;
using go_nfc_bt.Resx;
using go_nfc_bt.Native;
using Cargo.MELMENO.Core.Validations;
using Cargo.MELMENO.Model.Response;
using MvvmHelpers;
using Syncfusion.XForms.ComboBox;

namespace go_nfc_bt.ViewModels
{
    public class GraphViewModel : ViewModelBase
    {

        /// <summary>
        /// Set by the first InitializeAsync call, so later calls skip unpacking navigation data and
        /// only reapply landscape orientation.
        /// </summary>
        public  bool Init;
        private readonly ILocalDBService _localDBSvc;
        private int deviceReadId, deviceId;
        /// <summary>
        /// Read by AllTemperatureChanged to show or hide the P and H series, their legend entries
        /// and the extra Y axis together.
        /// </summary>
        public bool IsBT;

        ChartViewMode chartVM;

        string _serialNumber;

        public GraphViewModel()
        {
        }


        /// <summary>
        /// The chart model is created here as well, so readings arriving before InitializeAsync
        /// still have a target; the whole list is passed on to the chart model's own
        /// InitializeAsync.
        /// </summary>
        public async void AllTemperatureChanged(object sender, List<DeviceTemperature> e)
        {
            IsBusy = false;
            if (ChartVM == null)
                ChartVM = new ChartViewMode();

            IsBusy = false;
            ChartVM.IsVisible_P = IsBT;
            ChartVM.IsVisibleOnLegend_P = IsBT;


            // Writes through the backing field, which holds the same instance that the ChartVM
            // property returns.
            chartVM.IsVisible_YAXIS = IsBT;
            ChartVM.IsVisible_H = IsBT;
            ChartVM.IsVisibleOnLegend_H = IsBT;

            await ChartVM.InitializeAsync(e);

        }

    #region "Public Property"

        public GraphView Graph
        {
            get;set;
        }
        public ChartViewMode ChartVM
            {
                get { return chartVM; }
                set { SetProperty(ref chartVM, value); }
            }
    #endregion
            public GraphViewModel(ILocalDBService localDBService)
        {
            _localDBSvc = localDBService;
        }




        public string SerialNumber
        {
            get => _serialNumber;
            set => SetProperty(ref _serialNumber, value);
        }
        public void ViewModelClear()
        {
            DependencyService.Get<INativeService>().ScreenOrientationPortrait();
        }

        public override async Task InitializeAsync(object navigationData)

        {

            try
            {


                if (!Init)
                {

                    Init = true;

                    IsBusy = true;

                    // navigationData must be exactly an (int, int, string) tuple; any other type
                    // throws on the cast, and the catch below shows the generic error alert
                    // instead.
                    var (deviceID, deviceReadID, Serial_number) = ((int deviceID, int deviceReadID, string Serial_number))navigationData;

                    deviceId = deviceID;

                    deviceReadId = deviceReadID;

                    SerialNumber = Serial_number;


                    if (ChartVM == null)
                        ChartVM = new ChartViewMode();


                }
                // Outside the Init check, so every navigation to this screen forces landscape;
                // ViewModelClear undoes it.
                DependencyService.Get<INativeService>().ScreenOrientationLandscape();

            }
            catch (Exception ex)
            {
                var log = ex;

                await DialogService.ShowAlertAsync(Resources.ExceptionTitle, Resources.ExceptionMessage, Resources.DialogOk);
            }
            finally
            {
                IsBusy = false;
            }



        }

        public Task<Stream> GetGraphStream()
        {
            // Depends on the current view containing an SfChart named "Chart"; the returned stream
            // is the chart rendered as an image.
            var chart = NavigationService.GetCurrentView().FindByName<SfChart>("Chart");

            return chart.GetStreamAsync();
        }

        public ICommand BackCommand => new Command(async () =>
        {
            SettingsPreference.LastAction = (int)ActionTypeEnum.DownloadedList;
            await NavigationService.NavigateToAsync<GoReaderViewModel>();
        });


        public ICommand ShareImageCommand => new Command<object>(async sender =>
        {
            DependencyService.Get<INativeService>().ScreenOrientationPortrait();
            var button = (ImageButton)sender;
            // The button stays disabled while the popup opens so repeated taps cannot push it
            // twice; both exit paths re-enable it.
            button.IsEnabled = false;
            // if any popups are being displayed or pushed, then dont do anything
            if (PopupNavigation.Instance.PopupStack.Any())
            {
                button.IsEnabled = true;
                return;
            }

            // Opens the share popup with the device id and true as its navigation data.
            await NavigationService.NavigateToPopupAsync<ShareViewModel>(deviceId, true);
            button.IsEnabled = true;

        });



    }
}
