/*
 * Holds one alert's span both as nullable times and as preformatted strings, plus an icon name and
 * a due time; nothing here keeps the two forms in step.
 */
using System;
namespace Cargo.MELMENO.Model.GoReader
{
    public class OneAlert
    {
        public string MinDateTime_Local { get; set; }
        public string MaxDateTime_Local { get; set; }

        public DateTime? MinDateTime { get; set; }
        public DateTime? MaxDateTime { get; set; }

        public string IconName { get; set; }

        public string DueTime { get; set; }
    }
}
