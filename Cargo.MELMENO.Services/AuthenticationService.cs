/*
 * Sends the account-related HTTP calls through a fresh APIHelper for each call, so the service
 * itself keeps no state. Login and the app-update check post their request objects to fixed
 * endpoints taken from OversightAPI. GetSites sends a GET request with the stored auth token and
 * returns each site as a loose dictionary of field name to value.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cargo.MELMENO.Model.Request;
using Cargo.MELMENO.Model.Response;
using Cargo.MELMENO.Core.API;
using Cargo.MELMENO.Services.Interface;
using Cargo.MELMENO.Setting;

namespace Cargo.MELMENO.Services {
    public class AuthenticationService : IAuthenticationService {

        public AuthenticationService () { }

        public async Task<LoginResponse> Login (LoginRequest logInfo) {
            APIHelper api = new APIHelper ();
            // The base address and the relative path are passed separately. Nothing here stores
            // the returned login data for later calls.
            return await api.PostAsync<LoginResponse> (OversightAPI.Login_BaseAddress, OversightAPI.LoginURL, logInfo);
        }
        public async Task<AppUpdateResponse> CheckAppUpdate(AppUpdateRequest updateInfo)
        {
            APIHelper api = new APIHelper();
            return await api.PostAsync<AppUpdateResponse>(OversightAPI.ForceUpdate_BaseAddress, OversightAPI.appUpdateURL, updateInfo);
        }

        /// <summary>
        /// The stored auth token is read at call time, so a login must have set it first. The
        /// username is escaped into the query string.
        /// </summary>
        public async Task<List<Dictionary<string, object>>> GetSites(string username)
        {
            APIHelper api = new APIHelper();
            // EscapeDataString keeps the username from breaking the query string; for example, "a
            // b&c" becomes "a%20b%26c".
            return await api.GetAsyncCallForSites<List<Dictionary<string, object>>>(OversightAPI.userSiteBaseaddress,OversightAPI.userSiteURL_ByUserName+"?username="+Uri.EscapeDataString(username),SettingsPreference.AuthToken);
        }
    }
}
