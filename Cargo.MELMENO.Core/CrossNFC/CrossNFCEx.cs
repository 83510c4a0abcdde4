using System;
using System.Collections.Generic;

namespace Cargo.MELMENO.Core.CrossNFC
{
    /// <summary>
    /// Process-wide, in-memory NFC and Bluetooth state shared by the Android head and the app.
    /// The head puts each NFC read into Dictionaries (Clean first, then the new data and StartTime)
    /// before it forwards the intent: key = the raw tag memory image, value = true when the tag is
    /// an ST25DV64 (false: M24LR64), the flag the tag offsets are chosen by.
    /// </summary>
    public static class CrossNFCEx
    {
        public static Dictionary<byte[], bool> Dictionaries { get; set; } = new Dictionary<byte[], bool>();

        public static DateTime StartTime { get; set; }

        /// <summary>Set by the head on start; cleared by the reader page's first initialisation.</summary>
        public static bool IsRunFirst { get; set; }

        public static bool IsBTDisConnected { get; set; }

        /// <summary>The app-update prompt's answer, kept for the session only.</summary>
        public static bool AppUptodate { get; set; }

        public static bool UpdateSelected { get; set; }

        public static bool LaterSelected { get; set; }

        /// <summary>The reader's device id, sent with uploads.</summary>
        public static string deviceID { get; set; }

        public static string DeviceName { get; set; }

        /// <summary>
        /// Drops the collected tag data, so the next read does not reuse blocks of this one. The
        /// other flags stay.
        /// </summary>
        public static void Clean()
        {
            Dictionaries = new Dictionary<byte[], bool>();
            StartTime = default(DateTime);
        }
    }
}
