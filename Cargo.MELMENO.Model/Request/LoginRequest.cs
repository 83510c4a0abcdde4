/*
 * Login credentials: a userName and a Password string.
 */
namespace Cargo.MELMENO.Model.Request
{
    public class LoginRequest
    {
        public string userName { get; set; }

        public string Password { get; set; }
    }
}
