using Cargo.MELMENO.Model;
using Cargo.MELMENO.Setting;
using go_nfc_bt.Helpers;
using Syncfusion.SfChart.XForms;
using System;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;
using System.Timers;

namespace go_nfc_bt.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GraphView : ContentPage
    {
        #region Declaration Scope

        private object bindingContext;
        /// <summary>
        /// Read once when the page is constructed; a units setting changed later is not reflected
        /// on this page.
        /// </summary>
        private string tempUnits = Enum.GetName(typeof(Units),(Units)ApplicationSettings.TempUnits);

        #endregion Declaration Scope

        #region Constructor scope

        public GraphView() => InitializeComponent();
        private void SetPageProperties()
        {
            // Anonymous type with empty strings so template bindings such as TS_Local and
            // Temp_Format resolve to blank text instead of failing.
            bindingContext = new
            {
                TS_Local = string.Empty,
                Temp_Format = string.Empty,                
                Humid_Format = string.Empty,
                TempUnits = tempUnits,
            };

            BindingContext = bindingContext;
        }
        #endregion Constructor scope
    }
}
