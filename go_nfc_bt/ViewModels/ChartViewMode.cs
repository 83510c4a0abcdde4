/*
 * Sorts a list of device readings by temperature type into three chart series and sets the label
 * pattern for the temperature scale chosen in settings. The constructor creates the three empty
 * collections. InitializeAsync then fills them, skips readings whose Temp_Format is an empty
 * string, and hides the loading dialog. The humidity, probe and y-axis visibility flags are
 * bindable properties that nothing in this class sets.
 */
using Cargo.MELMENO.Core.ViewModel;
using Cargo.MELMENO.Model;
using Cargo.MELMENO.Model.Enum;
using Cargo.MELMENO.Services.Interface;
using Cargo.MELMENO.Setting;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace go_nfc_bt.ViewModels
{
    public class ChartViewMode : ViewModelBase
    {   
        private bool _isVisibleOnLegend_H;
        public bool IsVisibleOnLegend_H
        {
            get => _isVisibleOnLegend_H;
            set => SetProperty(ref _isVisibleOnLegend_H, value);
        }

        private bool _isVisible_H;
        public bool IsVisible_H
        {
            get => _isVisible_H;
            set => SetProperty(ref _isVisible_H, value);
        }

        private bool _isVisibleOnLegend_P;
        public bool IsVisibleOnLegend_P
        {
            get => _isVisibleOnLegend_P;
            set => SetProperty(ref _isVisibleOnLegend_P, value);
        }

        private bool _isVisible_P;
        public bool IsVisible_P
        {
            get => _isVisible_P;
            set => SetProperty(ref _isVisible_P, value);
        }

        private bool _isVisible_yaxis;
        public bool IsVisible_YAXIS
        {
            get => _isVisible_yaxis;
            set => SetProperty(ref _isVisible_yaxis, value);
        }
        /// <summary>
        /// Holds a pattern in the form of a .NET custom numeric format string. Applied that way,
        /// 21.456 shows as "21.46°C" and 0.5 shows as ".5°C", because # drops leading zeros.
        /// </summary>
        private string temp_symbol; //for tempscale
        public string TempSymbol
        {
            get => temp_symbol;
            set => SetProperty(ref temp_symbol, value);
        }
        /// <summary>
        /// These three collections are created once in the constructor, and InitializeAsync only
        /// adds to them, so a second call appends the same readings again.
        /// </summary>
        public ObservableCollection<DeviceTemperature> AmbientRangeData { get; set; }
        public ObservableCollection<DeviceTemperature> ProbeRangeData { get; set; }
        public ObservableCollection<DeviceTemperature> HumidityData { get; set; }        
        
        public ChartViewMode()
        {
            AmbientRangeData = new ObservableCollection<DeviceTemperature>();
            ProbeRangeData = new ObservableCollection<DeviceTemperature>();
            HumidityData = new ObservableCollection<DeviceTemperature>();

        }

        public async Task InitializeAsync(List<DeviceTemperature> deviceReadings)
        {
            if (SettingsPreference.IsCelsius)
                TempSymbol = "##.##°C";
            else TempSymbol = "##.##°F";


            // Writing the field directly bypasses SetProperty, so this assignment raises no
            // property-change notification.
            if (SettingsPreference.IsCelsius)
                temp_symbol = "##.##°C";
            else
                temp_symbol = "##.##°F";


            // With a null or empty list all three series stay empty, but the loading dialog is
            // still hidden below.
            if (deviceReadings != null && deviceReadings.Any())
            {
                deviceReadings.ForEach(x =>
                {
                    
                    // Readings of any other TemperatureType match no case and are dropped. A null
                    // Temp_Format is not equal to "", so such a reading is still added.
                    switch (x.TemperatureType)
                    {
                        case TemperatureTypeEnum.AmbientRange:
                            if (x.Temp_Format != "")
                            {
                                AmbientRangeData.Add(x);
                            }
                            break;
                        case TemperatureTypeEnum.ProbeRange:
                            if (x.Temp_Format != "")
                            {
                                ProbeRangeData.Add(x);
                            }
                            break;
                        case TemperatureTypeEnum.Humidity:
                            if (x.Temp_Format != "")
                            {
                                HumidityData.Add(x);
                            }
                            break;
                            
                    }
                });
            }
            // Hides the loading indicator even though this method does not show it.
            DialogService.HideLoading();
            // Awaiting an already completed task means the method runs synchronously to the end.
            await Task.FromResult(true);
        }
    }
}
