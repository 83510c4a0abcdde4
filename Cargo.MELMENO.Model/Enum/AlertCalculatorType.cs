/*
 * Alert direction (none, upper, lower) and five alert states numbered 0 to 4; kStateCoolDown_ is
 * the default state.
 */
using System;
namespace Cargo.MELMENO.Model.Enum
{
    public enum AlertCalculatorType
    {
        kTypeNone,
        kTypeUpper,
        kTypeLower
    }

    public enum AlertStateEnum
    {
        kStateCoolDown_,
        kStateIdle_,
        kStateStarting_,
        kStateActive_,
        kStateCoolDownInit_,
    }
}
