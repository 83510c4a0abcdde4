/*
 * Gives the offsets of fields read from an NFC tag, chosen by the isST25DV64 flag passed to the
 * constructor. On every getter the flagged offset is 64 more than the other, except that the
 * serial and part number getters return fixed values on iOS whatever the flag.
 */
using Xamarin.Forms;

namespace go_nfc_bt.Impl.NFC
{
    public class OffsetsAccessor
    {
        private bool mIsST25DV64;

        /// <summary>
        /// The flag is set once here and never changed, so switching layouts needs a new accessor.
        /// </summary>
        public OffsetsAccessor(bool isST25DV64)
        {
            mIsST25DV64 = isST25DV64;
        }

        public int getNextAddressOffset()
        {
            if (mIsST25DV64)
                return 103;
            else
                return 39;      // next address 39
        }

        /// <summary>
        /// iOS is checked before the flag; on each path the part number offset is 9 past the serial
        /// number: 88 and 97, 107 and 116, 43 and 52.
        /// </summary>
        public int getSerialNumberOffset()
        {
            if (Device.RuntimePlatform == "iOS")
                return 88;
            else
            if (mIsST25DV64)
                return 107;
            else
                return 43;       // serial number   43
        }

        public int getPartNumberOffset()
        {
            if (Device.RuntimePlatform == "iOS")
                return 97;
            else
                if (mIsST25DV64)
                return 116;
            else
                return 52;
        }

        public int getResetsOffset()
        {
            if (mIsST25DV64)
                return 128;      // reset count    128
            else
                return 64;       // reset count    64
        }

        /// <summary>
        /// The raw data offset, 128 or 192, lies past every other offset this class returns for the
        /// same flag.
        /// </summary>
        public int getRawDataOffset()
        {
            if (mIsST25DV64)
                return 192;
            else
                return 128;      // raw temperature   128
        }

        public int getWaitBeforeAlertOffset()
        {
            if (mIsST25DV64)
                return 91;
            else
                return 27;
        }

        public int getTopCountLimitOffset()
        {
            if (mIsST25DV64)
                return 100;         // top count limit
            else
                return 36;          // top count limit
        }

        public int getBottomCountLimitOffset()
        {
            if (mIsST25DV64)
                return 136;         // Botttom count limit
            else
                return 72;          // Botttom count limit
        }

        public int getEEPROM_Offset()
        {
            if (mIsST25DV64)
                return 105;
            else
                return 41;
        }

    }
}
