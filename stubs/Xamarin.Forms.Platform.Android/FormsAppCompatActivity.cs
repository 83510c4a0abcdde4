// Stand-in for Xamarin.Forms.Platform.Android's FormsAppCompatActivity: the activity that hosts
// a Forms application. It makes the application current and passes the activity's lifecycle on
// to it (start on the first resume, sleep on pause, resume after a pause), the back key to its
// pages and night mode changes as theme changes. There is no renderer: whoever plays the phone
// shows Application.Current.MainPage.
using System;
using Android.App;
using Android.OS;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : Activity
    {
        Application application;
        bool created, started, paused;

        // Layout resources of the tab bar and tool bar; no renderer inflates them here.
        public static int TabLayoutResource { get; set; }
        public static int ToolbarResource { get; set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            created = true;
        }

        protected void LoadApplication(Application application)
        {
            if (!created)
                throw new InvalidOperationException("Activity OnCreate was not called prior to loading the application. Did you forget a base.OnCreate call?");
            this.application = application ?? throw new ArgumentNullException(nameof(application));
            Application.SetCurrentApplication(application);
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (!started) application?.SendStart();
            else if (paused) application?.SendResume();
            started = application != null;
            paused = false;
        }

        protected override void OnPause()
        {
            base.OnPause();
            paused = true;
            application?.SendSleep();
        }

        // A night mode change reaches the application as a change of its requested theme.
        public override void OnConfigurationChanged(global::Android.Content.Res.Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
            application?.TriggerThemeChanged(new AppThemeChangedEventArgs(application.RequestedTheme));
        }

        // The top modal page, else the main page, handles the key; a modal page that does not is
        // closed; otherwise the activity finishes.
        public override void OnBackPressed()
        {
            var main = application?.MainPage;
            var modals = main?.Navigation.ModalStack;
            var top = modals?.Count > 0 ? modals[modals.Count - 1] : main;
            if (top != null && top.SendBackButtonPressed()) return;
            if (top != main)
            {
                main.Navigation.PopModalAsync();
                return;
            }
            base.OnBackPressed();
        }
    }
}
