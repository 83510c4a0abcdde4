using go_nfc_bt.Interface;

[assembly: Xamarin.Forms.Dependency(typeof(go_nfc_bt.Droid.DependencyObject.FileBaseUrl))]
namespace go_nfc_bt.Droid.DependencyObject
{
    /// <summary>The head's asset folder, which relative links in the bundled pages resolve against.</summary>
    public class FileBaseUrl : IFileBaseUrl
    {
        public string Get() => "file:///android_asset/";
    }
}
