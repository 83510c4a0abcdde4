/*
 * Maps view model types to pages by naming convention and shows them, keeping one main page that
 * is either a MasterDetailPage or a NavigationPage. Every navigation goes the same way: on the
 * main thread, CreatePage builds the page, resolves the view model from Locator and binds it, and
 * ShowAsync places or pushes the page. Only after that does the view model's InitializeAsync run
 * with the parameter. Popups take the same path but are pushed through Rg.Plugins.Popup instead of
 * ShowAsync. InitializeAsync starts the app by navigating to the ViewModelBase subclass named
 * MainViewModel in the application's assembly.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Cargo.MELMENO.Core.Container;
using Cargo.MELMENO.Core.ViewModel;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Cargo.MELMENO.Core.Navigation
{
    /// <summary>
    /// Owns Application.Current.MainPage. The page of a view model X.ViewModels.NameViewModel is
    /// X.Views.NameView in the view model's assembly, or else any page type there named NameView
    /// (GoReaderView lives in Views.GoReader). A MasterDetailPage becomes the MainPage; other pages
    /// are pushed onto the Detail's NavigationPage (made on first use) or onto the MainPage's.
    /// Page work runs on the main thread.
    /// </summary>
    public class NavigationService : INavigationService
    {
        private const string ShellViewModelName = "MainViewModel";

        public Task InitializeAsync()
        {
            // First throws when the application assembly has no such view model, so startup fails
            // instead of showing nothing.
            Type shellType = Application.Current.GetType().Assembly.GetTypes()
                .First(t => t.Name == ShellViewModelName && typeof(ViewModelBase).IsAssignableFrom(t));
            return InternalNavigateToAsync(shellType, null);
        }

        public Task NavigateToAsync<TViewModel>() where TViewModel : ViewModelBase
        {
            return InternalNavigateToAsync(typeof(TViewModel), null);
        }

        public Task NavigateToAsync<TViewModel>(object parameter) where TViewModel : ViewModelBase
        {
            return InternalNavigateToAsync(typeof(TViewModel), parameter);
        }

        public Task NavigateBackAsync()
        {
            return RunOnMainThreadAsync(() =>
            {
                // Pops from the Detail's stack when there is a MasterDetailPage, else from the
                // main NavigationPage; with neither there is nothing to pop and the task completes
                // at once.
                NavigationPage navigationPage = CurrentNavigationPage();
                return navigationPage != null ? navigationPage.PopAsync() : Task.CompletedTask;
            });
        }

        public Task<TViewModel> NavigateToPopupAsync<TViewModel>(bool animate = true) where TViewModel : ViewModelBase
        {
            return NavigateToPopupAsync<TViewModel>(null, animate);
        }

        public async Task<TViewModel> NavigateToPopupAsync<TViewModel>(object parameter, bool animate = true) where TViewModel : ViewModelBase
        {
            ViewModelBase viewModel = null;
            await RunOnMainThreadAsync(() =>
            {
                // The cast throws if the conventional page for this view model is not a PopupPage.
                var page = (PopupPage)CreatePage(typeof(TViewModel), out viewModel);
                return PopupNavigation.Instance.PushAsync(page, animate);
            });
            // viewModel is assigned inside the lambda before the awaited task completes, inline or
            // queued, so it is set here; initialization starts only after the popup push has
            // finished.
            await viewModel.InitializeAsync(parameter);
            return (TViewModel)viewModel;
        }

        public Xamarin.Forms.Page GetCurrentView()
        {
            Page mainPage = Application.Current?.MainPage;
            if (mainPage is MasterDetailPage masterDetailPage)
            {
                // With a NavigationPage as Detail, the top of its stack is current; any other
                // Detail is current itself.
                return (masterDetailPage.Detail as NavigationPage)?.CurrentPage ?? masterDetailPage.Detail;
            }
            if (mainPage is NavigationPage navigationPage)
            {
                return navigationPage.CurrentPage;
            }
            return mainPage;
        }

        private async Task InternalNavigateToAsync(Type viewModelType, object parameter)
        {
            ViewModelBase viewModel = null;
            // CreatePage fills viewModel before the awaited task completes, and InitializeAsync
            // starts only after the page is shown or pushed.
            await RunOnMainThreadAsync(() => ShowAsync(CreatePage(viewModelType, out viewModel)));
            await viewModel.InitializeAsync(parameter);
        }

        /// <summary>Shows the page; MainPage is set before any await, so it is a page at once.</summary>
        private static Task ShowAsync(Page page)
        {
            Application application = Application.Current;
            // A MasterDetailPage replaces the whole app, dropping any earlier stack.
            if (page is MasterDetailPage)
            {
                application.MainPage = page;
                return Task.CompletedTask;
            }
            if (application.MainPage is MasterDetailPage masterDetailPage)
            {
                // Closes the flyout so the newly pushed page is visible.
                masterDetailPage.IsPresented = false;
                if (masterDetailPage.Detail is NavigationPage detailNavigation)
                {
                    return detailNavigation.PushAsync(page);
                }
                // A Detail that is not a NavigationPage is replaced by a new stack rooted at the
                // page.
                masterDetailPage.Detail = new NavigationPage(page);
                return Task.CompletedTask;
            }
            if (application.MainPage is NavigationPage navigationPage)
            {
                return navigationPage.PushAsync(page);
            }
            // With a plain page or none as MainPage, the page becomes the root of a new
            // NavigationPage.
            application.MainPage = new NavigationPage(page);
            return Task.CompletedTask;
        }

        private static NavigationPage CurrentNavigationPage()
        {
            Page mainPage = Application.Current.MainPage;
            // Falls back to the MainPage's own NavigationPage when there is no MasterDetailPage or
            // its Detail is not one; returns null when neither holds.
            return (mainPage as MasterDetailPage)?.Detail as NavigationPage ?? mainPage as NavigationPage;
        }

        /// <summary>Makes the view model's page and the view model, and binds them.</summary>
        private static Page CreatePage(Type viewModelType, out ViewModelBase viewModel)
        {
            Type pageType = GetPageTypeForViewModel(viewModelType);
            // The page type needs a public parameterless constructor.
            var page = (Page)Activator.CreateInstance(pageType);
            // The view model is resolved from Locator, not constructed here.
            viewModel = (ViewModelBase)Locator.Instance.Resolve(viewModelType);
            page.BindingContext = viewModel;
            return page;
        }

        private static Type GetPageTypeForViewModel(Type viewModelType)
        {
            Assembly assembly = viewModelType.Assembly;
            // Replace acts on every occurrence in the full name, so
            // go_nfc_bt.ViewModels.SettingsViewModel becomes go_nfc_bt.Views.SettingsView.
            string viewName = viewModelType.FullName.Replace("ViewModel", "View");
            Type pageType = assembly.GetType(viewName);
            if (pageType == null)
            {
                string simpleName = viewModelType.Name.Replace("ViewModel", "View");
                // The fallback searches the whole assembly by simple name, limited to Page types;
                // with several matches the first one found wins.
                pageType = assembly.GetTypes().FirstOrDefault(t => t.Name == simpleName && typeof(Page).IsAssignableFrom(t));
            }
            if (pageType == null)
            {
                throw new InvalidOperationException("No page found for " + viewModelType.FullName);
            }
            return pageType;
        }

        /// <summary>
        /// Runs the page work at once on the main thread, otherwise queues it there through
        /// Device.BeginInvokeOnMainThread; the task ends when that work has ended.
        /// </summary>
        private static Task RunOnMainThreadAsync(Func<Task> work)
        {
            // Already on the main thread, the work runs inline and its own task is returned, so
            // its exceptions surface unchanged.
            if (!Device.IsInvokeRequired)
            {
                return work();
            }
            // The TaskCompletionSource carries the outcome of the queued work back to the caller.
            var done = new TaskCompletionSource<bool>();
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    await work();
                    done.SetResult(true);
                }
                catch (Exception e)
                {
                    // Without this, the caller's task would never finish when the page work fails.
                    done.SetException(e);
                }
            });
            return done.Task;
        }
    }
}
