/*
 * Upload result; its errorCode and errorDescription differ only in letter case from the inherited
 * ErrorCode and ErrorDescription.
 */
namespace Cargo.MELMENO.Model.Response
{
    public class UploadLoggerResponse : BaseResponse
    {
        public string id { get; set; }

        public string blobType { get; set; }

        public int errorCode { get; set; }

        public string errorDescription { get; set; }
    }
}
