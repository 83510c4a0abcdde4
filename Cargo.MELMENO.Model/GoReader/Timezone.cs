/*
 * Describes one time zone, with its offset from UTC stored in minutes as a double.
 */
namespace Cargo.MELMENO.Model.GoReader
{
    public class Timezone
    {
        public string TimeZoneId { get; set; }

        public string DisplayName { get; set; }

        public double UtcOffsetMinutes { get; set; }

        public bool SupportsDST { get; set; }

        public string FullName { get; set; }
    }
}
