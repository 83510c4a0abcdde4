using Syncfusion.XlsIO;
using Setting.Services;
using Services.GoTEFormat;
using Xamarin.Forms;
using Cargo.MELMENO.Services;
using Xamarin.Forms.Internals;
using go_nfc_bt.Resources.Localization;
using Services;
using Xamarin.Essentials;
using Syncfusion.Pdf;
using Services.Go;
using Cargo.MELMENO.Model.Dto.SubModel;
using go_nfc_bt.Views.GoReader.Popup;
using Xamarin.Forms.Xaml;
using System.Runtime.CompilerServices;
using go_nfc_bt.ViewModels.GoReader;
using Rg.Plugins.Popup.Extensions;
using Cargo.MELMENO.Model.GoTEF;
using go_nfc_bt.Views.Setting;
using Model.tmp;
using Cargo.MELMENO.Core.Base;
using Cargo.MELMENO.Setting.Services;
using Model.AppSetting;
using Cargo.MELMENO.Core;
using Cargo.MELMENO.Services.Info;
using go_nfc_bt.Views.MELMENO.Popup;
using go_nfc_bt.Views.Popup;
using Cargo.MELMENO.Services.Models;
using Microsoft.AppCenter.Analytics;
using go_nfc_bt.Views.Popup.Materials;
using LocationDatabase = Services.GoTEFormat.LocationDatabase;
namespace go_nfc_bt.Views.GoReader
{
	[global::Xamarin.Forms.Xaml.XamlFilePathAttribute("Views\\GoReader\\GoReaderView.xaml")]
	[global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
	public partial class GoReaderView : global::Xamarin.Forms.ContentPage
	{
	}
}
