/*
 * Login result: user ids, an API token, creation and update times as strings, and names. It also
 * lists account numbers and approved receivers, and inherits its error fields from BaseResponse.
 */
using System.Collections.Generic;
namespace Cargo.MELMENO.Model.Response
{
    public class LoginResponse : BaseResponse
    {
        public string vId { get; set; }
        public string uId { get; set; }
        public string apiToken { get; set; }
        public string createdAt { get; set; }
        public string firstName { get; set; }
        public string updatedAt { get; set; }
        public string lastName { get; set; }
        public string userName { get; set; }


        public List<Accounts> Accounts { get; set; }
        public List<ApprovedReceivers> ApprovedReceivers { get; set; }

    }

    /// <summary>
    /// Each Accounts entry holds only an account number, and each ApprovedReceivers entry holds
    /// only a corpParent string.
    /// </summary>
    public class Accounts
    {
        public int number { get; set; }
    }

    public class ApprovedReceivers
    {
        public string corpParent { get; set; }
    }
}
