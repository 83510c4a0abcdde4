// Stand-in for Xamarin.Forms.Platform.Android's Forms class: Init installs Forms' platform
// services for a phone with no renderer. Work for the main thread goes onto MainLooper, timers
// are delayed posts there, named sizes and system styles are a phone's, and animations are off
// (as with Android's animator duration scale 0), so they jump to their end.
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static void Init(Context activity, Bundle bundle)
        {
            // The thread that starts Forms is the main thread, unless the phone has named one.
            if (!MainLooper.IsPrepared) MainLooper.Prepare();
            Device.PlatformServices = new PhonePlatformServices(activity as Activity);
            Device.Info = new PhoneDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
        }

        public static void SetFlags(params string[] flags) => Device.SetFlags(flags);
    }

    sealed class PhonePlatformServices : IPlatformServices
    {
        static readonly HttpClient http = new HttpClient();
        readonly Activity activity;

        public PhonePlatformServices(Activity activity) { this.activity = activity; }

        public bool IsInvokeRequired => !MainLooper.IsMainThread;
        public OSAppTheme RequestedTheme =>
            (activity?.Resources.Configuration.UiMode & global::Android.Content.Res.UiMode.NightMask) == global::Android.Content.Res.UiMode.NightYes ? OSAppTheme.Dark : OSAppTheme.Light;
        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => MainLooper.Post(action);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            void Tick()
            {
                if (callback()) MainLooper.PostDelayed(Tick, interval);
            }
            MainLooper.PostDelayed(Tick, interval);
        }

        public Ticker CreateTicker() => new LooperTicker();
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => Hex(SHA256.Create(), input);
        public string GetMD5Hash(string input) => Hex(MD5.Create(), input);

        static string Hex(HashAlgorithm algorithm, string input)
        {
            using (algorithm)
                return string.Concat(algorithm.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Caption: return 12;
                case NamedSize.Medium: return 17;
                case NamedSize.Body:
                case NamedSize.Subtitle: return 16;
                case NamedSize.Large: return 22;
                case NamedSize.Title: return 24;
                case NamedSize.Header: return 96;
                default: return 14; // Default, Small
            }
        }

        /// <summary>
        /// Every name gives Color.Default in this stub, whereas on Android named system colors
        /// resolve to real colors.
        /// </summary>
        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var response = await http.GetAsync(uri, cancellationToken).ConfigureAwait(false);
            return response.IsSuccessStatusCode ? await response.Content.ReadAsStreamAsync().ConfigureAwait(false) : null;
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new IsolatedStore();

        // The phone would hand the address to its browser; here it is only told.
        public void OpenUriAction(Uri uri) => Console.WriteLine("[open uri] " + uri);

        public void QuitApplication() => activity?.Finish();

        // No renderer measures views here.
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();
    }

    sealed class LooperTicker : Ticker
    {
        static readonly TimeSpan frame = TimeSpan.FromMilliseconds(16);
        bool running;

        public override bool SystemEnabled => false;

        protected override void EnableTimer()
        {
            running = true;
            MainLooper.PostDelayed(Frame, frame);
        }

        protected override void DisableTimer() => running = false;

        void Frame()
        {
            if (!running) return;
            SendSignals(-1);
            MainLooper.PostDelayed(Frame, frame);
        }
    }

    // A 1080 x 2340 pixel screen at 2.75 pixels per unit, upright.
    sealed class PhoneDeviceInfo : DeviceInfo
    {
        public PhoneDeviceInfo() { CurrentOrientation = DeviceOrientation.Portrait; }
        public override Size PixelScreenSize => new Size(1080, 2340);
        /// <summary>
        /// Fixed, where a device reads its display: 1080 / 2.75 ≈ 392.7 by 2340 / 2.75 ≈ 850.9
        /// units, and the orientation stays Portrait because nothing changes it after the
        /// constructor.
        /// </summary>
        public override Size ScaledScreenSize => new Size(1080 / ScalingFactor, 2340 / ScalingFactor);
        public override double ScalingFactor => 2.75;
    }

    sealed class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            var resources = new ResourceDictionary();
            void Add(string key, NamedSize size) =>
                resources[key] = new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = Device.GetNamedSize(size, typeof(Label)) } } };
            Add(Device.Styles.TitleStyleKey, NamedSize.Title);
            Add(Device.Styles.SubtitleStyleKey, NamedSize.Subtitle);
            Add(Device.Styles.BodyStyleKey, NamedSize.Body);
            Add(Device.Styles.CaptionStyleKey, NamedSize.Caption);
            Add(Device.Styles.ListItemTextStyleKey, NamedSize.Medium);
            Add(Device.Styles.ListItemDetailTextStyleKey, NamedSize.Small);
            return resources;
        }
    }

    // The application's own store (image caches), as .NET's isolated storage.
    sealed class IsolatedStore : IIsolatedStorageFile
    {
        readonly IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();

        public Task CreateDirectoryAsync(string path)
        {
            store.CreateDirectory(path);
            return Task.CompletedTask;
        }

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(store.DirectoryExists(path));
        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(store.FileExists(path));
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(store.GetLastWriteTime(path));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
            Task.FromResult<Stream>(store.OpenFile(path, mode, access, share));
    }
}
