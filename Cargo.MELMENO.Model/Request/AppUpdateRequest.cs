/*
 * Update-check request that carries the store type and app name as integers and the current
 * version as text.
 */
namespace Cargo.MELMENO.Model.Request
{
    public class AppUpdateRequest
    {
        public AppUpdateRequest()
        {
        }

        public int AppStoreType { get; set; }
        public int AppName { get; set; }
        public string currentVersion { get; set; }
    }
}
