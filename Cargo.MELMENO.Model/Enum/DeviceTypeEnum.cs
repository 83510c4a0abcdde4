/*
 * No member is 0, so an unset DeviceTypeEnum field holds no named value.
 */
using System;
namespace Cargo.MELMENO.Model.Enum
{
    public enum DeviceTypeEnum
    {
        NFC=1,
        BT=2
    }
}
