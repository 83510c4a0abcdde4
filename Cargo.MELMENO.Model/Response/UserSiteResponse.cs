/*
 * One site entry with its name, company, numeric site and company ids, city and state.
 */
namespace Cargo.MELMENO.Model.Response
{
    public class UserSiteResponse
    {
        public string siteName { get; set; }
        public string companyName { get; set; }
        public int siteId { get; set; }
        public int companyId { get; set; }
        public string siteCity { get; set; }
        public string siteState { get; set; }
    }
}
