// Stand-in for Mono.Android's Android.App: activities with the lifecycle the system drives,
// the manifest attributes, pending intents and alert dialogs. The host program plays the
// system: it calls the Perform* methods and shows and answers the dialogs in Dialog.Showing.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;

namespace Android.App
{
    public class Activity : Context
    {
        public Intent Intent { get; set; }
        public bool IsFinishing { get; private set; }

        public virtual void Finish() => IsFinishing = true;
        public virtual void OnBackPressed() => Finish();

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnNewIntent(Intent intent) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults) { }
        public virtual void OnConfigurationChanged(Android.Content.Res.Configuration newConfig) { }

        // The system's calls into the activity, as Android's activity thread makes them.
        public void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);
        public void PerformResume() => OnResume();
        public void PerformPause() => OnPause();
        public void PerformNewIntent(Intent intent) => OnNewIntent(intent);

        // A configuration change (such as night mode) that the activity's manifest entry says it
        // handles itself: it is told instead of being recreated.
        public void PerformConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
            Resources.Configuration = newConfig;
            OnConfigurationChanged(newConfig);
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Name { get; set; }
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataMimeType { get; set; }
    }

    [Flags]
    public enum PendingIntentFlags { Mutable = 0x02000000 }

    public sealed class PendingIntent : Java.Lang.Object
    {
        public static PendingIntent GetActivities(Context context, int requestCode, Intent[] intents, PendingIntentFlags flags) =>
            new PendingIntent();
    }

    public class Dialog : Java.Lang.Object
    {
        static readonly List<Dialog> showing = new List<Dialog>();

        // The dialogs on the screen, oldest first.
        public static IReadOnlyList<Dialog> Showing => showing;

        public bool IsShowing => showing.Contains(this);
        public void Show() { if (!IsShowing) showing.Add(this); }
        public void Dismiss() => showing.Remove(this);
    }

    public class AlertDialog : Dialog
    {
        public const int ButtonPositive = -1, ButtonNegative = -2;
        readonly SortedDictionary<int, (string Text, EventHandler<DialogClickEventArgs> Handler)> buttons =
            new SortedDictionary<int, (string, EventHandler<DialogClickEventArgs>)>();

        AlertDialog() { }

        // What the screen shows: title, message and the button texts (negative button first,
        // as Android lays them out).
        public string Title { get; private set; }
        public string Message { get; private set; }
        public IEnumerable<string> ButtonTexts => buttons.Values.Select(b => b.Text);

        public void SetTitle(string title) => Title = title;
        public void SetMessage(string message) => Message = message;
        public void SetButton(string text, EventHandler<DialogClickEventArgs> handler) => buttons[ButtonPositive] = (text, handler);
        public void SetButton2(string text, EventHandler<DialogClickEventArgs> handler) => buttons[ButtonNegative] = (text, handler);

        // The user presses the button with that text: the dialog closes and its handler runs.
        // False when the dialog has no such button.
        public bool Press(string text)
        {
            foreach (var button in buttons)
            {
                if (!string.Equals(button.Value.Text, text, StringComparison.OrdinalIgnoreCase)) continue;
                Dismiss();
                button.Value.Handler?.Invoke(this, new DialogClickEventArgs(button.Key));
                return true;
            }
            return false;
        }

        // What is set on the builder goes to each dialog it creates.
        public class Builder : Java.Lang.Object
        {
            string title, message, positive;
            EventHandler<DialogClickEventArgs> onPositive;

            public Builder(Context context) { }

            public Builder SetTitle(string title) { this.title = title; return this; }
            public Builder SetMessage(string message) { this.message = message; return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { positive = text; onPositive = handler; return this; }

            public AlertDialog Create()
            {
                var dialog = new AlertDialog { Title = title, Message = message };
                if (positive != null) dialog.SetButton(positive, onPositive);
                return dialog;
            }
        }
    }
}
