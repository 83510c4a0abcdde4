/*
 * Posts a logger upload request to the cloud upload endpoint through a fresh APIHelper, passing a
 * token along with the body.
 */
using System;
using System.Threading.Tasks;
using Cargo.MELMENO.Model.Request;
using Cargo.MELMENO.Model.Response;
using Cargo.MELMENO.Core.API;
using Cargo.MELMENO.Services.Interface;

namespace Cargo.MELMENO.Services {
    public class UploadLoggerService : IUploadLoggerService {
        public UploadLoggerService () { }

        public async Task<UploadLoggerResponse> UploadLogger (UploadLoggerRequest loggerInfo, string token = null) {
            
            APIHelper api = new APIHelper ();
            
            // A null token is turned into an empty string, so the helper always receives a string,
            // never null.
            if (string.IsNullOrEmpty (token)) {
                token = "";
            }
             return await api.PostAsync<UploadLoggerResponse> ( OversightAPI.CloudUploadUrl,  OversightAPI.CloudUploadEndPoint, loggerInfo, token);
        }
    }
}
