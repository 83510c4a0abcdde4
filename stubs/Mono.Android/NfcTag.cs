// Stand-in for Mono.Android's Android.Nfc and Android.Nfc.Tech: the phone's NFC adapter and an
// ISO 15693 (NfcV) tag whose memory image comes from a file. NfcV.Transceive answers the two read
// commands that M24LR sends from that image the way the chip does, block by block.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Android.Content;
using Android.OS;

namespace Android.Nfc
{
    public sealed class NfcAdapter : Java.Lang.Object
    {
        public const string ActionNdefDiscovered = "android.nfc.action.NDEF_DISCOVERED";
        public const string ActionTagDiscovered = "android.nfc.action.TAG_DISCOVERED";
        public const string ActionTechDiscovered = "android.nfc.action.TECH_DISCOVERED";
        public const string ExtraTag = "android.nfc.extra.TAG";

        static readonly NfcAdapter adapter = new NfcAdapter();
        NfcAdapter() { }

        // The phone played here has NFC.
        public static NfcAdapter GetDefaultAdapter(Context context) => adapter;

        // The NFC switch of the phone's settings, on at first. Switch is the user flipping it;
        // StateChanged is the system's ACTION_ADAPTER_STATE_CHANGED broadcast that follows.
        public bool IsEnabled { get; private set; } = true;
        public static event Action<bool> StateChanged;

        public static void Switch(bool on)
        {
            adapter.IsEnabled = on;
            StateChanged?.Invoke(on);
        }

        // The system's tag dispatch: the intent that a tap with this tag delivers. A tag whose
        // memory starts with an NFC Forum type 5 capability container (E1 or E2) holds NDEF data
        // and comes as NDEF_DISCOVERED, any other as TAG_DISCOVERED; the tag is in ExtraTag.
        public static Intent DiscoveredIntent(Tag tag)
        {
            bool ndef = tag.Memory.Length > 0 && (tag.Memory[0] == 0xE1 || tag.Memory[0] == 0xE2);
            return new Intent(ndef ? ActionNdefDiscovered : ActionTagDiscovered).PutExtra(ExtraTag, tag);
        }
    }

    public sealed class Tag : Java.Lang.Object, IParcelable
    {
        readonly byte[] id;

        // A tag in the field: its identifier (in the byte order Tag.GetId gives) and its memory,
        // read in blocks of blockSize bytes (the last block is padded with zeros).
        public Tag(byte[] id, byte[] memory, int blockSize = 4)
        {
            this.id = (byte[])id.Clone();
            BlockSize = blockSize;
            Memory = new byte[(memory.Length + blockSize - 1) / blockSize * blockSize];
            Array.Copy(memory, Memory, memory.Length);
        }

        internal byte[] Memory { get; }
        internal int BlockSize { get; }

        public byte[] GetId() => (byte[])id.Clone();

        // A tag file is the memory image: raw bytes, or, for a .hex or .txt file, hex digits
        // (spaces, line breaks and ':' ignored, '#' starts a comment) where a line "id <hex>"
        // gives the identifier. Without one, the identifier is an M24LR64's ISO 15693 UID (E0 02 2C
        // ..., least significant byte first) with a serial made from the memory's hash.
        public static Tag FromFile(string path)
        {
            var ext = Path.GetExtension(path).ToLowerInvariant();
            byte[] id = null, bytes;
            if (ext != ".hex" && ext != ".txt")
            {
                bytes = File.ReadAllBytes(path);
                return new Tag(DefaultId(bytes), bytes);
            }
            var memory = new StringBuilder();
            foreach (var raw in File.ReadAllLines(path))
            {
                var line = raw.Split('#')[0].Trim();
                if (line.StartsWith("id", StringComparison.OrdinalIgnoreCase)) id = Hex(line.Substring(2));
                else memory.Append(line);
            }
            bytes = Hex(memory.ToString());
            return new Tag(id ?? DefaultId(bytes), bytes);
        }

        static byte[] Hex(string text)
        {
            var digits = new string(text.Where(c => !char.IsWhiteSpace(c) && c != ':').ToArray());
            return Enumerable.Range(0, digits.Length / 2).Select(i => Convert.ToByte(digits.Substring(2 * i, 2), 16)).ToArray();
        }

        static byte[] DefaultId(byte[] memory)
        {
            using (var sha = SHA1.Create())
                return sha.ComputeHash(memory).Take(5).Concat(new byte[] { 0x2C, 0x02, 0xE0 }).ToArray();
        }
    }
}

namespace Android.Nfc.Tech
{
    public sealed class Ndef : Java.Lang.Object
    {
        public static Java.Lang.Class Class { get; } = new Java.Lang.Class("android.nfc.tech.Ndef");
    }

    public sealed class NdefFormatable : Java.Lang.Object
    {
        public static Java.Lang.Class Class { get; } = new Java.Lang.Class("android.nfc.tech.NdefFormatable");
    }

    public sealed class NfcA : Java.Lang.Object
    {
        public static Java.Lang.Class Class { get; } = new Java.Lang.Class("android.nfc.tech.NfcA");
    }

    // ISO 15693 tag technology. Requests are [flags][command][parameters], of whose flags only the
    // protocol extension (0x08) is read; the answer is [response flags][data], or [0x01][error code].
    public sealed class NfcV : Java.Lang.Object
    {
        const byte ProtocolExtension = 0x08;
        const byte NotSupported = 0x01, NotRecognized = 0x02, BlockNotAvailable = 0x10;

        NfcV(Tag tag) { Tag = tag; }

        public static NfcV Get(Tag tag) => tag == null ? null : new NfcV(tag);

        public Tag Tag { get; }
        public bool IsConnected { get; private set; }

        public void Connect() => IsConnected = true;
        public void Close() => IsConnected = false;

        public byte[] Transceive(byte[] data)
        {
            if (!IsConnected) throw new InvalidOperationException("Call Connect() first!");
            if (data == null || data.Length < 2) return Error(NotRecognized);
            byte flags = data[0], command = data[1];
            int p = 2;
            bool wide = (flags & ProtocolExtension) != 0;
            int first, count;
            switch (command)
            {
                case 0x23: // read multiple blocks: first block, number of blocks - 1
                    if (!Read(data, ref p, wide ? 2 : 1, out first) || !Read(data, ref p, 1, out count)) return Error(NotRecognized);
                    count++;
                    break;
                case 0x33: // extended read multiple blocks
                    if (!Read(data, ref p, 2, out first) || !Read(data, ref p, 2, out count)) return Error(NotRecognized);
                    count++;
                    break;
                default:
                    return Error(NotSupported);
            }
            int size = Tag.BlockSize, blocks = Tag.Memory.Length / size;
            if (first + count > blocks) return Error(BlockNotAvailable);
            using (var answer = new MemoryStream())
            {
                answer.WriteByte(0x00);
                for (int block = first; block < first + count; block++)
                    answer.Write(Tag.Memory, block * size, size);
                return answer.ToArray();
            }
        }

        // A little-endian parameter of the given width.
        static bool Read(byte[] data, ref int p, int width, out int value)
        {
            value = 0;
            if (p + width > data.Length) return false;
            for (int i = 0; i < width; i++) value |= data[p + i] << (8 * i);
            p += width;
            return true;
        }

        static byte[] Error(byte code) => new byte[] { 0x01, code };
    }
}
