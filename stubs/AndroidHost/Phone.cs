// The phone (stubs/AndroidHost): the system that drives the activity's lifecycle and delivers
// NFC taps, the renderer that shows the pages (as text) and sends them Appearing/Disappearing,
// the dialogs and popups over them, and the user's finger and keyboard.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Nfc;
using Plugin.BLE.Simulation;
using Rg.Plugins.Popup.Services;
using Syncfusion.SfChart.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using Diagnostics = System.Diagnostics;
using Stopwatch = System.Diagnostics.Stopwatch;

namespace AndroidHost
{
    sealed class Phone
    {
        const string Help = "commands: screen · tap <n|text> · type <n> <text> · answer <button> · back · nfc <tag file> · nfcswitch <on|off> · ble <logger file> · home · open · theme <dark|light> · wait <seconds> · quit";
        static readonly TimeSpan Slice = TimeSpan.FromMilliseconds(50), Quiet = TimeSpan.FromMilliseconds(250), Longest = TimeSpan.FromSeconds(10);

        readonly Activity activity;
        readonly TextWriter output;
        // Forms alerts and action sheets (AlertArguments, ActionSheetArguments) and Android
        // AlertDialogs, oldest first.
        readonly List<object> dialogs = new List<object>();
        readonly List<Page> shown = new List<Page>();
        List<(string Text, Action Tap, Action<string> Type)> targets = new List<(string, Action, Action<string>)>();
        List<string> lines = new List<string>();

        // The app's HTTP requests under way, as the runtime's HTTP activity source reports them.
        static int pendingRequests;
        static readonly Diagnostics.ActivityListener Requests = new Diagnostics.ActivityListener
        {
            ShouldListenTo = source => source.Name == "System.Net.Http",
            Sample = (ref Diagnostics.ActivityCreationOptions<Diagnostics.ActivityContext> _) => Diagnostics.ActivitySamplingResult.PropagationData,
            ActivityStarted = _ => Interlocked.Increment(ref pendingRequests),
            ActivityStopped = _ => Interlocked.Decrement(ref pendingRequests),
        };

        public Phone(Activity activity, TextWriter output)
        {
            this.activity = activity;
            this.output = output;
            Diagnostics.ActivitySource.AddActivityListener(Requests);
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (_, alert) => MainLooper.Post(() => dialogs.Add(alert)));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (_, sheet) => MainLooper.Post(() => dialogs.Add(sheet)));
        }

        public bool Crashed { get; private set; }

        // The user starts the app from the launcher, or, with a tag file, by tapping that tag.
        public void Start(string tagFile = null)
        {
            // On Android an app's documents folder is its own files folder.
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create));
            activity.Intent = tagFile == null ? new Intent("android.intent.action.MAIN") : NfcAdapter.DiscoveredIntent(Tag.FromFile(tagFile));
            Do(() =>
            {
                activity.PerformCreate(null);
                activity.PerformResume();
            });
            Print();
        }

        // Runs one command; false when the phone is done (quit, or the app has closed).
        public bool Execute(string line)
        {
            var words = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return true;
            string rest = words.Length > 1 ? words[1].Trim() : "";
            switch (words[0])
            {
                case "quit": return false;
                case "screen": Pump(TimeSpan.Zero); break;
                case "tap": Do(() => Find(rest).Tap?.Invoke()); break;
                case "type": Do(() => TypeText(rest)); break;
                case "answer": Do(() => Answer(rest)); break;
                case "back": Do(Back); break;
                case "nfc": Do(() => Nfc(rest)); break;
                case "nfcswitch" when rest == "on" || rest == "off": Do(() => NfcAdapter.Switch(rest == "on")); break; // NFC in the phone's settings
                case "ble": Do(() => Ble(rest)); break;
                case "theme": Do(() => Theme(rest)); break;
                case "wait" when double.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out double seconds):
                    Pump(TimeSpan.FromSeconds(seconds));
                    break;
                case "home": Do(activity.PerformPause); break; // the home key: the app goes to the background
                case "open": Do(activity.PerformResume); break; // back to the app from the launcher
                default: output.WriteLine(Help); return true;
            }
            if (activity.IsFinishing)
            {
                output.WriteLine("(the app has closed)");
                return false;
            }
            Print();
            return true;
        }

        // ---- running the app ----

        void Do(Action action)
        {
            Guard(action);
            Pump(TimeSpan.Zero);
        }

        void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (InputError e)
            {
                output.WriteLine("?? " + e.Message);
            }
            catch (Exception e)
            {
                Crashed = true;
                output.WriteLine("!! the app crashed: " + e);
            }
        }

        // Runs the main thread for the given time, then until nothing has happened for a moment
        // and no network request is pending.
        void Pump(TimeSpan time)
        {
            var clock = Stopwatch.StartNew();
            var lastWork = TimeSpan.Zero;
            while (clock.Elapsed < time || (clock.Elapsed - lastWork < Quiet && clock.Elapsed < time + Longest))
            {
                int work = 1;
                Guard(() => work = MainLooper.Run(Slice) + Refresh());
                if (work > 0 || Volatile.Read(ref pendingRequests) > 0) lastWork = clock.Elapsed;
            }
        }

        // What a renderer does: pages coming on screen appear, pages leaving it disappear.
        int Refresh()
        {
            int changes = 0;
            var now = new List<Page>();
            Collect(TopPage(), now);
            foreach (var page in shown.Except(now).ToList())
            {
                shown.Remove(page);
                page.SendDisappearing();
                changes++;
            }
            foreach (var page in now.Except(shown).ToList())
            {
                shown.Add(page);
                ((IVisualElementController)page).IsPlatformEnabled = true;
                page.SendAppearing();
                if (page is INavigationPageController navigation)
                {
                    navigation.PopRequested -= Popping;
                    navigation.PopRequested += Popping;
                }
                changes++;
            }
            foreach (var popup in PopupNavigation.Instance.PopupStack)
                ((IVisualElementController)popup).IsPlatformEnabled = true;
            foreach (var dialog in Dialog.Showing.Except(dialogs.OfType<Dialog>()).ToList())
            {
                dialogs.Add(dialog);
                changes++;
            }
            return changes + dialogs.RemoveAll(d => d is Dialog native && !native.IsShowing);
        }

        // As Android's navigation renderer does, a pop shows the page below before the stack
        // changes: it appears while the popped page is still the current page.
        void Popping(object sender, NavigationRequestedEventArgs e)
        {
            var below = ((INavigationPageController)sender).Peek(1);
            if (below == null || !shown.Contains(e.Page)) return;
            shown.Remove(e.Page);
            e.Page.SendDisappearing();
            shown.Add(below);
            ((IVisualElementController)below).IsPlatformEnabled = true;
            below.SendAppearing();
        }

        static Page TopPage()
        {
            var main = Application.Current?.MainPage;
            var modals = main?.Navigation.ModalStack;
            return modals?.Count > 0 ? modals[modals.Count - 1] : main;
        }

        static void Collect(Page page, List<Page> pages)
        {
            if (page == null) return;
            pages.Add(page);
            if (page is FlyoutPage flyout)
            {
                Collect(flyout.Flyout, pages);
                Collect(flyout.Detail, pages);
            }
            else if (page is IPageContainer<Page> container) Collect(container.CurrentPage, pages);
        }

        // ---- the user's commands ----

        (string Text, Action Tap, Action<string> Type) Find(string which)
        {
            if (int.TryParse(which, out int n) && n >= 1 && n <= targets.Count) return targets[n - 1];
            var found = targets.Where(t => string.Equals(t.Text, which, StringComparison.OrdinalIgnoreCase))
                .Concat(targets.Where(t => t.Text?.IndexOf(which, StringComparison.OrdinalIgnoreCase) >= 0)).ToList();
            if (found.Count == 0 || which.Length == 0) throw new InputError("nothing on the screen is " + which);
            return found[0];
        }

        void TypeText(string rest)
        {
            var words = rest.Split(new[] { ' ' }, 2);
            var target = Find(words[0]);
            if (target.Type == null) throw new InputError(words[0] + " takes no text");
            target.Type(words.Length > 1 ? words[1] : "");
        }

        void Answer(string button)
        {
            for (int i = dialogs.Count - 1; i >= 0; i--)
            {
                switch (dialogs[i])
                {
                    case AlertArguments alert when Same(alert.Accept, button) || Same(alert.Cancel, button):
                        dialogs.RemoveAt(i);
                        alert.SetResult(Same(alert.Accept, button));
                        return;
                    case ActionSheetArguments sheet when SheetButtons(sheet).Any(b => Same(b, button)):
                        dialogs.RemoveAt(i);
                        sheet.SetResult(SheetButtons(sheet).First(b => Same(b, button)));
                        return;
                    case AlertDialog native when native.Press(button):
                        return;
                }
            }
            throw new InputError("no dialog has the button " + button);
        }

        // The back key: a dialog takes it first (and is cancelled); an open flyout closes;
        // otherwise the activity handles it. The popups are not told: the activity does not
        // forward the key to them.
        void Back()
        {
            switch (dialogs.LastOrDefault())
            {
                case Dialog native:
                    native.Dismiss();
                    return;
                case AlertArguments alert:
                    dialogs.Remove(alert);
                    alert.SetResult(false);
                    return;
                case ActionSheetArguments sheet:
                    dialogs.Remove(sheet);
                    sheet.SetResult(null);
                    return;
            }
            if (TopPage() is FlyoutPage flyout && flyout.IsPresented) flyout.IsPresented = false;
            else activity.OnBackPressed();
        }

        // A tap with a tag: the system pauses the activity, delivers the tag's intent, resumes it.
        void Nfc(string file)
        {
            if (!File.Exists(file)) throw new InputError("no tag file " + file);
            if (!NfcAdapter.GetDefaultAdapter(activity).IsEnabled) return; // NFC is off: no tag is read
            var intent = NfcAdapter.DiscoveredIntent(Tag.FromFile(file));
            activity.PerformPause();
            activity.PerformNewIntent(intent);
            activity.PerformResume();
        }

        // The loggers described in the file come in range; one already in range under the same
        // name is replaced (it has logged on since).
        void Ble(string file)
        {
            if (!File.Exists(file)) throw new InputError("no logger file " + file);
            List<SimulatedPeripheral> loggers;
            try
            {
                loggers = SimulatedLoggers.Load(file);
            }
            catch (InvalidDataException e)
            {
                throw new InputError(e.Message);
            }
            foreach (var logger in loggers)
            {
                foreach (var old in SimulatedRadio.InRange.Where(p => p.Name == logger.Name).ToList()) SimulatedRadio.TakeOutOfRange(old);
                SimulatedRadio.BringInRange(logger);
            }
        }

        // The user turns the phone's dark theme on or off; the activity handles the change itself
        // (its manifest entry lists uiMode), so it is told rather than recreated.
        void Theme(string which)
        {
            if (which != "dark" && which != "light") throw new InputError("theme dark or theme light");
            var night = which == "dark" ? global::Android.Content.Res.UiMode.NightYes : global::Android.Content.Res.UiMode.NightNo;
            activity.PerformConfigurationChanged(new global::Android.Content.Res.Configuration { UiMode = global::Android.Content.Res.UiMode.TypeNormal | night });
        }

        // ---- the screen ----

        void Print()
        {
            lines = new List<string>();
            targets = new List<(string, Action, Action<string>)>();
            var top = TopPage();
            if (top == null) lines.Add("(no page)");
            else ShowPage(top);
            foreach (var popup in PopupNavigation.Instance.PopupStack)
            {
                lines.Add($"--- popup: {Name(popup)} ---");
                lines.Add("  " + Target("outside", popup.SendBackgroundClick) + " (outside the popup)");
                Walk(popup.Content, "  ");
            }
            foreach (var dialog in dialogs) ShowDialog(dialog);
            output.WriteLine(string.Join(Environment.NewLine, lines));
        }

        void ShowPage(Page page)
        {
            switch (page)
            {
                case FlyoutPage flyout when flyout.IsPresented:
                    lines.Add(Target("close menu", () => flyout.IsPresented = false) + " (close menu)");
                    ShowPage(flyout.Flyout);
                    return;
                case FlyoutPage flyout:
                    lines.Add(Target("menu", () => flyout.IsPresented = true) + " (menu)");
                    ShowPage(flyout.Detail);
                    return;
                case NavigationPage navigation:
                    ShowPage(navigation.CurrentPage);
                    return;
                case MultiPage<Page> tabs:
                    lines.Add("tabs: " + string.Join(" | ", tabs.Children.Select(child =>
                        Target(child.Title, () => tabs.CurrentPage = child) + " " + child.Title + (child == tabs.CurrentPage ? " *" : ""))));
                    ShowPage(tabs.CurrentPage);
                    return;
            }
            lines.Add($"=== {Name(page)} ===");
            if (page.IsBusy) lines.Add("  (busy)");
            Children(page, "  ", false);
        }

        void ShowDialog(object dialog)
        {
            switch (dialog)
            {
                case AlertArguments alert:
                    DialogLines("alert", alert.Title, alert.Message, alert.Cancel, alert.Accept);
                    break;
                case ActionSheetArguments sheet:
                    DialogLines("choose", sheet.Title, null, SheetButtons(sheet).ToArray());
                    break;
                case AlertDialog native:
                    DialogLines("dialog", native.Title, native.Message, native.ButtonTexts.ToArray());
                    break;
            }
        }

        void DialogLines(string kind, string title, string message, params string[] buttons)
        {
            lines.Add($"--- {kind}: {title} ---");
            if (!string.IsNullOrEmpty(message)) lines.Add("  " + message.Replace("\n", "\n  "));
            lines.Add("  answer: " + string.Join(" | ", buttons.Where(b => b != null)));
        }

        void Walk(Element element, string indent, bool quiet = false)
        {
            if (element == null || element is VisualElement visual && !visual.IsVisible) return;
            var taps = (element as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
            if (taps?.Count > 0 && !(element is IButtonController))
            {
                string text = Text(element);
                // One tap here fires every tap recognizer on the view whatever its
                // NumberOfTapsRequired, unlike a real single tap, which skips recognizers that
                // need two or more taps.
                lines.Add(indent + Target(text, () => taps.ForEach(t => t.SendTapped((View)element))) + " (tap) " + text);
                Children(element, indent + "    ", true);
                return;
            }
            switch (element)
            {
                case Label label:
                    if (!quiet && Text(label) is string text && text.Length > 0) lines.Add(indent + text);
                    return;
                case Button button:
                    // SendClicked raises only Clicked and runs the button's command. A real tap
                    // also raises Pressed and Released, so handlers on those never run here.
                    lines.Add(indent + Target(button.Text, ((IButtonController)button).SendClicked, button.IsEnabled) + " (button) " + button.Text);
                    return;
                case ImageButton image:
                    // As for Button, only Clicked is raised, not Pressed or Released.
                    lines.Add(indent + Target(Source(image.Source), ((IButtonController)image).SendClicked, image.IsEnabled) + " (image button) " + Source(image.Source));
                    return;
                case Entry entry:
                    Input(indent, "entry", entry, entry.Placeholder, entry.IsPassword, () => ((IEntryController)entry).SendCompleted());
                    return;
                case SearchBar search:
                    Input(indent, "search", search, search.Placeholder, false, () => ((ISearchBarController)search).OnSearchButtonPressed());
                    return;
                case Picker picker:
                    lines.Add(indent + Target(picker.Title, null, picker.IsEnabled, choice => picker.SelectedIndex = Choice(picker.Items, choice))
                        + $" (picker) {picker.Title}: {(picker.SelectedIndex >= 0 ? picker.Items[picker.SelectedIndex] : "")}");
                    return;
                case CheckBox box:
                    lines.Add(indent + Target("checkbox", () => box.IsChecked = !box.IsChecked, box.IsEnabled) + (box.IsChecked ? " [x]" : " [ ]"));
                    return;
                case Switch toggle:
                    lines.Add(indent + Target("switch", () => toggle.IsToggled = !toggle.IsToggled, toggle.IsEnabled) + (toggle.IsToggled ? " (switch) on" : " (switch) off"));
                    return;
                case Image image:
                    if (image.Source?.IsEmpty == false) lines.Add(indent + "(image) " + Source(image.Source));
                    return;
                case ActivityIndicator busy:
                    if (busy.IsRunning) lines.Add(indent + "(busy)");
                    return;
                case WebView web:
                    lines.Add(indent + "(web) " + (web.Source is UrlWebViewSource url ? url.Url : (web.Source as HtmlWebViewSource)?.Html?.Length + " characters of HTML"));
                    return;
                case ListView list:
                    ShowList(list, indent);
                    return;
                case SfChart chart:
                    ShowChart(chart, indent);
                    return;
            }
            Children(element, indent, quiet);
        }

        // A chart as its renderer draws it: the title, then each visible series' points in the
        // label formats of its axes.
        void ShowChart(SfChart chart, string indent)
        {
            lines.Add(indent + "(chart) " + chart.Title?.Text);
            foreach (var series in chart.Series.Where(s => s.IsVisible))
            {
                string x = chart.PrimaryAxis?.LabelStyle?.LabelFormat, y = (series.YAxis ?? chart.SecondaryAxis)?.LabelStyle?.LabelFormat;
                var points = (series.ItemsSource?.Cast<object>() ?? Enumerable.Empty<object>()).Select(item => Value(item, series.XBindingPath, x) + " " + Value(item, series.YBindingPath, y));
                lines.Add(indent + "  " + series.Label + ": " + string.Join(", ", points));
            }
        }

        static string Value(object item, string path, string format) =>
            item.GetType().GetProperty(path)?.GetValue(item) is IFormattable value ? value.ToString(format, CultureInfo.CurrentCulture) : "";

        void Children(Element element, string indent, bool quiet)
        {
            foreach (var child in ((IElementController)element).LogicalChildren) Walk(child, indent, quiet);
        }

        void Input(string indent, string kind, InputView input, string placeholder, bool password, Action done)
        {
            var text = password ? new string('*', input.Text?.Length ?? 0) : input.Text;
            lines.Add(indent + Target(placeholder ?? kind, null, input.IsEnabled && !input.IsReadOnly, typed =>
            {
                // Unlike a real keyboard, which changes the text one key at a time, the whole text
                // is set in one go, giving at most one TextChanged. Completed, or the search
                // press, is then always sent, as if the user had also pressed the return key.
                input.Text = typed;
                done();
            }) + $" ({kind}{(string.IsNullOrEmpty(placeholder) ? "" : " " + placeholder)}) \"{text}\"");
        }

        void ShowList(ListView list, string indent)
        {
            var controller = (IListViewController)list;
            var cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            Walk(controller.HeaderElement, indent);
            for (int i = 0; i < cells.Count; i++)
            {
                int index = i;
                Row(cells[i], indent, () => controller.NotifyRowTapped(index, cells[index]));
            }
            Walk(controller.FooterElement, indent);
        }

        void Row(Cell cell, string indent, Action tap)
        {
            string text = Text(cell);
            lines.Add(indent + Target(text, tap, cell.IsEnabled) + " (row) " + text);
            if (cell is ViewCell viewCell) Walk(viewCell.View, indent + "    ", true);
            foreach (var action in cell.ContextActions)
                lines.Add(indent + "    " + Target(action.Text, () => ((IMenuItemController)action).Activate(), action.IsEnabled) + " (context) " + action.Text);
        }

        // Numbers something that can be tapped or typed into; a disabled one does nothing.
        string Target(string text, Action tap, bool enabled = true, Action<string> type = null)
        {
            Action refuse = () => throw new InputError("that is disabled");
            targets.Add((text, enabled ? tap : refuse, enabled ? type : null));
            return $"[{targets.Count}]" + (enabled ? "" : " (disabled)");
        }

        // ---- texts ----

        static string Text(object element) => string.Join(" | ", Texts(element));

        static IEnumerable<string> Texts(object element)
        {
            if (element == null || element is VisualElement visual && !visual.IsVisible) yield break;
            string text;
            switch (element)
            {
                case Label label: text = label.FormattedText?.ToString() ?? label.Text; break;
                case Button button: text = button.Text; break;
                case InputView input: text = input.Text; break;
                case Image image when image.Source?.IsEmpty == false: text = "(" + Source(image.Source) + ")"; break;
                case ViewCell cell: text = Text(cell.View); break;
                default: text = null; break;
            }
            if (!string.IsNullOrWhiteSpace(text)) yield return string.Join(" / ", text.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0));
            if (element is Element parent && !(element is ViewCell))
                foreach (var child in ((IElementController)parent).LogicalChildren)
                    foreach (var childText in Texts(child))
                        yield return childText;
        }

        static string Name(Page page) => string.IsNullOrEmpty(page.Title) ? page.GetType().Name : $"{page.Title} ({page.GetType().Name})";

        static string Source(ImageSource source) =>
            (source as FileImageSource)?.File ?? (source as UriImageSource)?.Uri?.ToString() ?? source?.GetType().Name ?? "image";

        static IEnumerable<string> SheetButtons(ActionSheetArguments sheet) =>
            (sheet.Buttons ?? Enumerable.Empty<string>()).Concat(new[] { sheet.Destruction, sheet.Cancel }).Where(b => b != null);

        static bool Same(string a, string b) => a != null && string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);

        static int Choice(IList<string> items, string choice)
        {
            int index = items.ToList().FindIndex(item => Same(item, choice));
            if (index < 0 && choice.Trim().Length > 0) index = items.ToList().FindIndex(item => item?.IndexOf(choice.Trim(), StringComparison.OrdinalIgnoreCase) >= 0);
            if (index < 0) throw new InputError("no choice " + choice);
            return index;
        }

        sealed class InputError : Exception
        {
            public InputError(string message) : base(message) { }
        }
    }
}
