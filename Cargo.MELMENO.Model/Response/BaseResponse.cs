/*
 * Error fields inherited by LoginResponse and UploadLoggerResponse; ltApiError is a separate
 * string.
 */
namespace Cargo.MELMENO.Model.Response
{
    public class BaseResponse
    {
        public int ErrorCode { get; set; }

        public string ErrorDescription { get; set; }

        public string LocalizedErrorMessage { get; set; }

        public string ltApiError { get; set; }
    }
}
