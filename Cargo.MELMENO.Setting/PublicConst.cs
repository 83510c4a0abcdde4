/*
 * Compile-time string constants for NFC alerts, default display and CSV time formats, and a key
 * matching a stored preference name.
 */
namespace Cargo.MELMENO.Setting
{
    public class PublicConst
    {
        public const string NFC_ALERT_TITLE = "NFC";
        public const string NFC_MIME_TYPE = "application/com.companyname.go_nfc_bt";
        public const string TIME_FORMAT = "MMM dd, yyyy hh:mm:ss tt";
        public const string CSV_TIME_FORMAT = "yyyy/MM/dd hh:mm tt";

        public const string IsUserLoggedIn = "IsUserLoggedIn";
    }
}
