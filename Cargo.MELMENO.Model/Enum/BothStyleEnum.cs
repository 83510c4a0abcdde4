/*
 * Both is 0 and therefore the default; NFC is 1 and BT is 2.
 */
namespace Cargo.MELMENO.Model.Enum
{
    public enum BothStyleEnum
    {
        Both,
        NFC,
        BT

    }
}
