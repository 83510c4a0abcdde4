using Rg.Plugins.Popup.Services;
using System.Collections.Concurrent;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using go_nfc_bt.Model.GoReader;
using go_nfc_bt.Model.Common;
using go_nfc_bt.Model.GoReader.Common;
using Newtonsoft.Json;
using go_nfc_bt.Reader;
using go_nfc_bt.Reader.GTag;
using go_nfc_bt.Reader.GClick;
using go_nfc_bt.Reader.GApp;
using go_nfc_bt.Reader.GCapture;
using Plugin.BLE;
using Plugin.BLE.Abstractions.EventArgs;
using go_nfc_bt.Views.Settings;
using go_nfc_bt.Views.GoReader.PowerCycle;
using go_nfc_bt.Views.GoReader.Locate;
using go_nfc_bt.Views.GoReader.TokenTID;
using go_nfc_bt.Views.GoReader.GCapture;
using go_nfc_bt.Views.GoReader.Password;
using CrossPlatformTextToSpeech;
using Xamarin.Essentials;
using go_nfc_bt.Views.GoReader.GCapture.MatchedTagsCapture;
using go_nfc_bt.Views.GoReader.HMI;
using go_nfc_bt.Views.GoReader.GCapture.UnmatchedTagsCapture;
using go_nfc_bt.Views.GoReader.Inventory;
using go_nfc_bt.Views.GoReader.Settings;
using go_nfc_bt.Services.Resolver;
using go_nfc_bt.Services.Tags;
using go_nfc_bt.Services.Configurations;
using go_nfc_bt.Resource.DataList;
using Model.GoReader;
using go_nfc_bt.Model.GoReader.Common.NotificationCommands.BarcodeStartStop;
using Cargo.MELMENO.Setting;

namespace go_nfc_bt.Views.GoReader
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GoReaderView : ContentPage
    {
        /// <summary>
        /// Runs once per page instance; the back-button flag below is an attached property that
        /// only a hosting NavigationPage reads, so it has no effect when shown outside one.
        /// </summary>
        public GoReaderView()
        {
            // Must come first: it builds the XAML-defined controls, which are null until this call
            // returns.
            InitializeComponent();

            // Hide the back button on the root view
            NavigationPage.SetHasBackButton(this, false);
        }
    }
}
