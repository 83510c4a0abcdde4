/*
 * Two themes; Light is 0 and therefore the default value.
 */
namespace Cargo.MELMENO.Model.Enum
{
    public enum Theme
    {
        Light,
        Dark
    }
}
