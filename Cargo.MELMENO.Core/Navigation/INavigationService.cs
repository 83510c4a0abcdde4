using System.Threading.Tasks;
using Cargo.MELMENO.Core.ViewModel;

namespace Cargo.MELMENO.Core.Navigation
{
    /// <summary>
    /// View-model-first navigation: each target view model's page is looked up by name, given
    /// the view model as its BindingContext and shown, then the view model is initialised once
    /// with the parameter.
    /// </summary>
    public interface INavigationService
    {
        /// <summary>Shows the app shell (MainViewModel's page) as the new root; it goes on to the reader.</summary>
        Task InitializeAsync();

        Task NavigateToAsync<TViewModel>() where TViewModel : ViewModelBase;

        Task NavigateToAsync<TViewModel>(object parameter) where TViewModel : ViewModelBase;

        Task NavigateBackAsync();

        /// <summary>Opens the view model's popup page and returns the initialised view model.</summary>
        Task<TViewModel> NavigateToPopupAsync<TViewModel>(bool animate = true) where TViewModel : ViewModelBase;

        Task<TViewModel> NavigateToPopupAsync<TViewModel>(object parameter, bool animate = true) where TViewModel : ViewModelBase;

        /// <summary>The page on top of the main navigation, popups left out; safe from any thread.</summary>
        Xamarin.Forms.Page GetCurrentView();
    }
}
