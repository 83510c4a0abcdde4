/*
 * Shows one device's stored readings as a table with one tab per reading type, plus sorting, text
 * search, a share popup and back navigation. InitializeAsync unpacks the navigation tuple and
 * selects the ambient tab; InitAllTemperatureAsync then loads the readings for a read id from the
 * local database, expands each into typed entries in AllTemperature, and raises
 * AllTemperatureChanged, whose handler re-applies the current tab. The tab setter filters
 * AllTemperature into the shown Temperatures list and a backing list that search filters from.
 * Sorting direction is driven by the IconImage text rather than by the value passed in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Cargo.MELMENO.Core.ViewModel;
using Cargo.MELMENO.Model;
using Cargo.MELMENO.Model.Enum;
using Cargo.MELMENO.Model.SqliteEntities;
using Cargo.MELMENO.Services.Interface;
using Cargo.MELMENO.Setting;
using go_nfc_bt.Native;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace go_nfc_bt.ViewModels
{
    public class TableViewModel : ViewModelBase
    {
        readonly ILocalDBService _localDBSvc;
        bool _isBT;
        public bool IsBT
        {
            get => _isBT;
            set
            {
                SetProperty(ref _isBT, value);
            }
        }
        public bool SwitchScreen = true;
        public bool isInitAllTemperature;

        public event EventHandler<List<DeviceTemperature>> AllTemperatureChanged;
        void AllTemperatureAfterChanged(object sender, List<DeviceTemperature> e)
        {
            SelectedTabIndex = _selectedTabIndex;
        }

        public List<DeviceTemperature> AllTemperature { get; private set; }

        public TableViewModel(ILocalDBService localDBService)
        {
            _localDBSvc = localDBService;
            AllTemperatureChanged += AllTemperatureAfterChanged;
        }

        /// <summary>
        /// Runs at most once per view model, because the flag is set only after the load completes;
        /// IsBusy stays true while the database query is awaited, and as an async void method its
        /// exceptions are not returned to the caller.
        /// </summary>
        public async void InitAllTemperatureAsync(int deviceReadId)
        {
            if (isInitAllTemperature)
                return;

            IsBusy = true;

            if (Temperatures != null)
                Temperatures.Clear();

            var allReading = await _localDBSvc.Table<DeviceReading>().Where(x => x.DeviceReadId == deviceReadId).OrderBy(x => x.TS).ToListAsync();
            List<DeviceTemperature> temperatures = new List<DeviceTemperature>();
            foreach (var read in allReading)
            {
                temperatures.Add(new DeviceTemperature(read.AmbientTemperature, read.TS, TemperatureTypeEnum.AmbientRange));
                // Over Bluetooth every reading adds probe and humidity entries; otherwise both are
                // added only when the probe temperature is nonzero, so a reading with probe 0
                // yields just its ambient entry.
                if (IsBT)
                    temperatures.Add(new DeviceTemperature(read.ProbeTemprature, read.TS, TemperatureTypeEnum.ProbeRange));
                else if(read.ProbeTemprature != 0)
                    temperatures.Add(new DeviceTemperature(read.ProbeTemprature, read.TS, TemperatureTypeEnum.ProbeRange));
                if (IsBT)
                    temperatures.Add(new DeviceTemperature(read.Humidity, read.TS, TemperatureTypeEnum.Humidity));
                else if(read.ProbeTemprature!=0)
                    temperatures.Add(new DeviceTemperature(read.Humidity, read.TS, TemperatureTypeEnum.Humidity));
            }
            AllTemperature = temperatures;
            isInitAllTemperature = true;
            IsBusy = false;

            IconImage = "down";

            // The handler re-assigns SelectedTabIndex, rebuilding the visible list for the current
            // tab from the freshly loaded data.
            AllTemperatureChanged?.Invoke(this, temperatures);

        }

        public override Task InitializeAsync(object navigationData)
        {
            DialogService.ShowLoading("loading...");
            if(SwitchScreen)
                DependencyService.Get<INativeService>().ScreenOrientationPortrait();
            // navigationData must be exactly an (int, int, string) tuple, or this unboxing cast
            // throws InvalidCastException.
            var (deviceID, deviceReadId, serialNumber) = ((int, int, string))navigationData;
            this.deviceID = deviceID;
            SerialNumber = serialNumber;
            // Data is usually not loaded yet here, so this first selection produces an empty list
            // until the load event re-applies the tab.
            SelectedTabIndex = (int)TemperatureTypeEnum.AmbientRange;
            DialogService.HideLoading();
            return Task.FromResult(true);
        }

        int deviceID;

        string _serialNumber;
        public string SerialNumber
        {
            get => _serialNumber;
            set
            {
                SetProperty(ref _serialNumber, value);
            }
        }

        int _selectedTabIndex = (int)TemperatureTypeEnum.AmbientRange;

        public int SelectedTabIndex
        {
            get => _selectedTabIndex;
            set
            {
                SetProperty(ref _selectedTabIndex, value);
                TemperatureTypeEnum temperatureType = (TemperatureTypeEnum)value;
                // Both fields receive the same list instance; with no loaded data they get a new
                // empty list, so search and sort never see null.
                if (AllTemperature != null && AllTemperature.Count > 0)
                    _currentIndexTemperatures = Temperatures = AllTemperature?.Where(p => p.TemperatureType == temperatureType)?.ToList();
                else
                    _currentIndexTemperatures = Temperatures = new List<DeviceTemperature>();

                // Only the search text is reset; the list just built is already unfiltered, so no
                // search needs to run.
                SearchText = string.Empty;
            }
        }

        List<DeviceTemperature> _currentIndexTemperatures;
        List<DeviceTemperature> _temperatures;
        public List<DeviceTemperature> Temperatures
        {
            get => _temperatures;
            set => SetProperty(ref _temperatures, value);
        }

        bool _currentIsAscend = true;
        public bool CurrentIsAscend
        {
            get => _currentIsAscend;
            set
            {
                SetProperty(ref _currentIsAscend, value);
                // The direction comes from the icon, not from the value passed in: "down" marks
                // the ascending order that a load or tab change shows, so each set flips it.
                if (IconImage == "up")
                {
                    IconImage = "down";
                    Temperatures = Temperatures.OrderBy(p => p.TS).ToList();
                }
                else
                {
                    IconImage = "up";
                    Temperatures = Temperatures.OrderByDescending(p => p.TS).ToList();
                }
            }
        }

        /// <summary>
        /// Resetting the icon to "down" first makes the next sort tap switch to descending order.
        /// </summary>
        public ICommand TabChanged => new Command((args) =>
        {
            int position = Convert.ToInt32(args);
            IconImage = "down";
            SelectedTabIndex = position;
        });

        string _searchText;
        public string SearchText
        {
            get => _searchText;
            set => SetProperty(ref _searchText, value);
        }
        string _iconImage;
        public string IconImage
        {
            get => _iconImage;
            set => SetProperty(ref _iconImage, value);
        }

        public ICommand SearchCommand => new Command((args) =>
        {
            if (!string.IsNullOrWhiteSpace(SearchText))
                Temperatures = _currentIndexTemperatures.Where(p => p.TS_Local.ToLower().Contains(SearchText.Trim().ToLower())).ToList();
            else
                Temperatures =  new List<DeviceTemperature>(_currentIndexTemperatures);
        });

        public ICommand SortList => new Command((args) =>
        {
            // The converted argument is stored, but the setter toggles direction from the icon
            // regardless of its value.
            CurrentIsAscend = Convert.ToBoolean(args);
        });

        public ICommand ShareImageCommand => new Command(async (sender) =>
        {
            // The sender must be the ImageButton itself; disabling it blocks repeated taps while
            // the popup opens.
            var button = (ImageButton)sender;
            button.IsEnabled = false;

            // If any popup is already on the stack, the button is re-enabled and no second popup
            // is opened.
            if (PopupNavigation.Instance.PopupStack.Any())
            {
                button.IsEnabled = true;
                return;
            }

            // Passes the device id and true to the share popup; the button is re-enabled only
            // after this navigation call completes.
            await NavigationService.NavigateToPopupAsync<ShareViewModel>(deviceID, true);
            button.IsEnabled = true;
        });

        public ICommand BackCommand => new Command(async () =>
        {
            // Recording the downloaded list before leaving tells the reader screen which action came last.
            SettingsPreference.LastAction = (int)ActionTypeEnum.DownloadedList;
            await NavigationService.NavigateToAsync<GoReaderViewModel>();
        });
    }
}
