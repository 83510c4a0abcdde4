using System.Linq;
using System.Threading.Tasks;
using Cargo.MELMENO.Core.ViewModel;
using Cargo.MELMENO.Model.Enum;
using Cargo.MELMENO.Model.SqliteEntities;
using Cargo.MELMENO.Services.Interface;

namespace go_nfc_bt.ViewModels
{
    /// <summary>
    /// Results of one device read, shown as the summary, alert, graph and table tabs. Opened with
    /// the device (a SqliteEntities Device, or its int id) as navigation data; the tabs show the
    /// device's newest read.
    /// </summary>
    public class TabbedViewModel : ViewModelBase
    {
        private readonly ILocalDBService _localDBSvc;
        private (int deviceId, int deviceReadId, string serialNumber) tabData;
        private object currentTab;

        public TabbedViewModel(ILocalDBService localDBService, SummaryViewModel summaryVM, AlertViewModel alertVM, GraphViewModel graphVM, TableViewModel tableVM)
        {
            _localDBSvc = localDBService;
            SummaryVM = summaryVM;
            AlertVM = alertVM;
            GraphVM = graphVM;
            TableVM = tableVM;
        }

        public SummaryViewModel SummaryVM { get; }
        public AlertViewModel AlertVM { get; }
        public GraphViewModel GraphVM { get; }
        public TableViewModel TableVM { get; }

        public override async Task InitializeAsync(object navigationData)
        {
            Device device = navigationData is int id ? await _localDBSvc.QueryAsync<Device>(id) : navigationData as Device;
            // A logger tapped in range comes as an unsaved entity (Id 0): its stored row has the
            // same serial and type.
            if (device != null && device.Id == 0)
            {
                string serialNumber = device.SerialNumber;
                int type = device.Type;
                device = (await _localDBSvc.QueryAsync<Device>(x => x.SerialNumber == serialNumber && x.Type == type)).FirstOrDefault();
            }
            if (device == null)
                return;

            int deviceReadId = await _localDBSvc.GetTheLastRecordByDeviceId(device.Id);
            tabData = (device.Id, deviceReadId, device.SerialNumber);
            GraphVM.IsBT = TableVM.IsBT = device.Type == (int)DeviceTypeEnum.BT;
            TableVM.AllTemperatureChanged += GraphVM.AllTemperatureChanged;

            await SummaryVM.InitializeAsync(tabData);
            await AlertVM.InitializeAsync(tabData);
            await TableVM.InitializeAsync(tabData);
            AlertVM.GetAlertData(deviceReadId);
            TableVM.InitAllTemperatureAsync(deviceReadId);
        }

        /// <summary>
        /// TabbedView calls this with the view model of the tab that came up. The graph turns the
        /// screen to landscape; leaving it turns it back to portrait.
        /// </summary>
        public async Task TabChangedAsync(object tab)
        {
            if (currentTab == GraphVM && tab != GraphVM)
                GraphVM.ViewModelClear();
            currentTab = tab;
            if (tab == GraphVM)
                await GraphVM.InitializeAsync(tabData);
        }
    }
}
