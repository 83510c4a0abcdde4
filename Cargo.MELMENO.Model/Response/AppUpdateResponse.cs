/*
 * Update-check result: required and forced flags, the new version, title, message and store link.
 * Its error fields are declared here because it does not derive from BaseResponse.
 */
namespace Cargo.MELMENO.Model.Response
{
    public class AppUpdateResponse
    {
        public AppUpdateResponse()
        {
        }

        public bool AppUpdateRequired { get; set; }
        public bool ForceUpdate { get; set; }
        public string NewVersion { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public int ErrorCode { get; set; }
        public string ErrorDescription { get; set; }
        public string StoreURL { get; set; }
    }
}
