/*
 * Defines how a logger's data is posted to the cloud upload endpoint, with an optional token.
 */
using System.Threading.Tasks;
using Cargo.MELMENO.Model.Request;
using Cargo.MELMENO.Model.Response;

namespace Cargo.MELMENO.Services.Interface
{
    public interface IUploadLoggerService
    {
        Task<UploadLoggerResponse> UploadLogger(UploadLoggerRequest loggerInfo, string token = null);


    }
}
