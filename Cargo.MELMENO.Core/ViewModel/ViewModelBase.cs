using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Cargo.MELMENO.Core.Common.BASE.Services.Interface;
using Cargo.MELMENO.Core.Container;
using Cargo.MELMENO.Core.Navigation;

namespace Cargo.MELMENO.Core.ViewModel
{
    /// <summary>
    /// Base of every view model. The navigation and dialog services are taken on first use (the
    /// navigation service from the Locator), so view models made with new have them too.
    /// NavigationService calls InitializeAsync once per navigation; Loaded is only ever called by
    /// the code that opened the view model.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        private INavigationService navigationService;
        private IDialogService dialogService;
        private bool isBusy;
        private string title;

        public event PropertyChangedEventHandler PropertyChanged;

        public INavigationService NavigationService
        {
            get { return navigationService ?? (navigationService = Locator.Instance.Resolve<INavigationService>()); }
        }

        public IDialogService DialogService
        {
            get { return dialogService ?? (dialogService = new Services.DialogService()); }
        }

        public bool IsBusy
        {
            get { return isBusy; }
            set { SetProperty(ref isBusy, value); }
        }

        public string Title
        {
            get { return title; }
            set { SetProperty(ref title, value); }
        }

        public virtual Task InitializeAsync(object navigationData)
        {
            return Task.CompletedTask;
        }

        public virtual Task Loaded(object navigationData)
        {
            return Task.CompletedTask;
        }

        protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "")
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
            {
                return false;
            }
            backingStore = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
