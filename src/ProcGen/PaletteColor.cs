/*
 * Enumerates named palette entries for generated models; Snow is zero and the default.
 */
namespace LastRide.ProcGen
{
    public enum PaletteColor
    {
        Snow,
        SnowShadow,
        Ice,
        RockLight,
        RockDark,
        WoodLight,
        WoodDark,
        Rust,
        MetalDark,
        RobotBody,
        Pine,
        Fabric,
        WarmGlow,
        Concrete,
        BeaconLight,
    }
}
