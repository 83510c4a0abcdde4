// Stand-in for Plugin.NFC (not served here), its Android side: CrossNFC is bound to the activity,
// which hands it every new intent. While the app listens, an NFC intent (NDEF, tech or tag
// discovered) that carries a tag under NfcAdapter.ExtraTag raises OnMessageReceived with that
// tag's ITagInfo, on the caller's thread. The tag's NDEF message is not read here, so its
// Records are empty; the app reads the logger memory itself. OnNfcStatusChanged follows the
// adapter's NFC switch.
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Nfc;

namespace Plugin.NFC
{
    public delegate void NdefMessageReceivedEventHandler(ITagInfo tagInfo);

    public delegate void TagListeningStatusChangedEventHandler(bool isListening);

    public delegate void OnNfcStatusChangedEventHandler(bool isEnabled);

    public interface INFC
    {
        /// <summary>The phone has an NFC adapter.</summary>
        bool IsAvailable { get; }
        /// <summary>NFC is switched on.</summary>
        bool IsEnabled { get; }
        void StartListening();
        void StopListening();
        event NdefMessageReceivedEventHandler OnMessageReceived;
        event TagListeningStatusChangedEventHandler OnTagListeningStatusChanged;
        /// <summary>NFC was switched on or off in the phone's settings.</summary>
        event OnNfcStatusChangedEventHandler OnNfcStatusChanged;
        /// <summary>Raised by iOS's reading sheet only; never on Android.</summary>
        event EventHandler OniOSReadingSessionCancelled;
    }

    public interface ITagInfo
    {
        byte[] Identifier { get; }
        bool IsSupported { get; }
        bool IsEmpty { get; }
        NDEFRecord[] Records { get; }
    }

    public class NDEFRecord
    {
        public byte[] Payload { get; set; }
    }

    public static class CrossNFC
    {
        static readonly AndroidNFC current = new AndroidNFC();

        /// <summary>This platform has an implementation.</summary>
        public static bool IsSupported => true;

        public static INFC Current => current;

        public static void Init(Activity activity) => current.Bind(activity);

        public static void OnNewIntent(Intent intent) => current.Deliver(intent);

        /// <summary>Looks the adapter up again, as the activity comes back to the foreground.</summary>
        public static void OnResume() => current.Rebind();
    }

    public static class NFCUtils
    {
        /// <summary>Upper-case hex digits, two per byte, joined by separator; empty for no bytes.</summary>
        public static string ByteArrayToHexString(byte[] bytes, string separator)
        {
            return bytes == null ? string.Empty : string.Join(separator ?? string.Empty, bytes.Select(b => b.ToString("X2")));
        }
    }

    sealed class AndroidNFC : INFC
    {
        static readonly string[] nfcActions = { NfcAdapter.ActionNdefDiscovered, NfcAdapter.ActionTechDiscovered, NfcAdapter.ActionTagDiscovered };

        Activity activity;
        NfcAdapter adapter;
        volatile bool listening;

        public AndroidNFC() { NfcAdapter.StateChanged += on => OnNfcStatusChanged?.Invoke(on); }

        public bool IsAvailable => adapter != null;
        public bool IsEnabled => adapter != null && adapter.IsEnabled;

        public event NdefMessageReceivedEventHandler OnMessageReceived;
        public event TagListeningStatusChangedEventHandler OnTagListeningStatusChanged;
        public event OnNfcStatusChangedEventHandler OnNfcStatusChanged;
        // Android has no reading sheet to cancel.
        public event EventHandler OniOSReadingSessionCancelled { add { } remove { } }

        internal void Bind(Activity activity)
        {
            this.activity = activity;
            Rebind();
        }

        internal void Rebind() => adapter = activity == null ? null : NfcAdapter.GetDefaultAdapter(activity);

        public void StartListening()
        {
            if (!IsAvailable)
                throw new InvalidOperationException("NFC is not available: CrossNFC.Init was not called with an activity, or the phone has no NFC adapter.");
            listening = true;
            OnTagListeningStatusChanged?.Invoke(true);
        }

        public void StopListening()
        {
            listening = false;
            OnTagListeningStatusChanged?.Invoke(false);
        }

        internal void Deliver(Intent intent)
        {
            if (!listening || !IsEnabled || intent == null || !nfcActions.Contains(intent.Action))
                return;
            if (intent.GetParcelableExtra(NfcAdapter.ExtraTag) is Tag tag)
                OnMessageReceived?.Invoke(new TagInfo(tag.GetId()));
        }
    }

    sealed class TagInfo : ITagInfo
    {
        public TagInfo(byte[] identifier) { Identifier = identifier; }

        public byte[] Identifier { get; }
        public bool IsSupported => true;
        public NDEFRecord[] Records { get; } = new NDEFRecord[0];
        public bool IsEmpty => Records.Length == 0;
    }
}
