/*
 * InRange is 0, so an unset TripStatusEnum reads as InRange.
 */
namespace Cargo.MELMENO.Model.Enum
{
    public enum TripStatusEnum
    {
        InRange,
        OutOfRange,
    }
}
