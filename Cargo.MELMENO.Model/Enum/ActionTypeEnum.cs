/*
 * DownloadedBoth is fixed at 3, so 2 is unused and DonwloadedNFC and DonwloadedBT become 4 and 5.
 */
namespace Cargo.MELMENO.Model.Enum
{
    public enum ActionTypeEnum
    {
        InRangeList,
        DownloadedList,
        DownloadedBoth = 3,
        DonwloadedNFC,
        DonwloadedBT

    }
}
