/*
 * Six label states numbered 0 to 5; NotActive is the default.
 */
namespace Cargo.MELMENO.Model.Enum
{
    public enum LableStatusEnum
    {
        NotActive,
        Active,
        ActiveWithAlert,
        Full,
        FullWithAlert,
        Unknown
    }
}
