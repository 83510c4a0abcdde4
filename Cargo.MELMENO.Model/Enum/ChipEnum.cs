/*
 * Chip kinds are numbered 0 to 3, with INVENTORY_ERROR fixed at 255.
 */
using System;
namespace Cargo.MELMENO.Model.Enum
{
    public enum ChipEnum
    {
        CHIP_UNKNOWN = 0,
        M24LR64,
        M24LR64E,
        ST25DV64,
        INVENTORY_ERROR = 0xFF
    }
}
