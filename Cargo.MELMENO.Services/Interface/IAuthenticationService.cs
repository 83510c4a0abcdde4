/*
 * Defines the account calls: login, the app-version check, and looking up the sites for a username
 * as untyped key/value records.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Cargo.MELMENO.Model.Request;
using Cargo.MELMENO.Model.Response;

namespace Cargo.MELMENO.Services.Interface
{
    public interface IAuthenticationService
    {
        Task<LoginResponse> Login(LoginRequest logInfo);
        Task<AppUpdateResponse> CheckAppUpdate(AppUpdateRequest updateInfo);

        Task<List<Dictionary<string, object>>> GetSites(string username);
    }
}
