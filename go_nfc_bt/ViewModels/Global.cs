/*
 * Keeps app-wide state flags and a reference to the reader view model in one shared object,
 * created lazily on the first call to Instance().
 */
namespace go_nfc_bt.ViewModels
{
    public class Global
    {
        public GoReaderViewModel goReaderViewModel_OBJ { get; set; }
        public bool openedFromLoger { get; set; }
        public bool apprestarted { get; set; }
        public bool readingProgress { get; set; }
        public bool scan_started { get; set; }
        public bool androidScanStarted { get; set; }
        public bool normalReading_bool { get; set; }

        private static Global _instance;
        private Global()
        {
            openedFromLoger = false;
            normalReading_bool = false;
            apprestarted = false;
            readingProgress = false;
            scan_started = false;
            // Only androidScanStarted starts out true.
            androidScanStarted = true;
        }

        /// <summary>
        /// Creates the instance on first use. After that every caller gets the same object, so a
        /// flag changed anywhere is seen everywhere.
        /// </summary>
        public static Global Instance()
        {
            if (_instance == null)
            {
                _instance = new Global();
            }
            return _instance;
        }
    }
}
