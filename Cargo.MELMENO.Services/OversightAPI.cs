/*
 * Holds the remote endpoints as pairs of a base address and a relative path. Each service hands
 * one pair to APIHelper. Login, update check, site lookup and upload each use a different host.
 */
namespace Cargo.MELMENO.Services
{
    public class OversightAPI
    {
        public const string Login_BaseAddress = "https://accounts-api.example/api/";
        public const string LoginURL = "users/login";
        public const string ForceUpdate_BaseAddress = "https://updates-api.example/api/";
        public const string appUpdateURL = "uoversight/getappversion";
        public const string userSiteBaseaddress = "https://sites-api.example/api/";
        /// <summary>
        /// GetSites appends a "?username=" query string to this path.
        /// </summary>
        public const string userSiteURL_ByUserName = "loggers/companies/GetReceiverSitesByReceiverUsername";
        public const string CloudUploadUrl = "https://upload-api.example/api/";
        public const string CloudUploadEndPoint = "reads";
        

    }
}
