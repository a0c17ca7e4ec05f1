/// <summary>
/// Sound kinds with explicit numbers; None is zero, the default for unset fields.
/// </summary>
public enum SoundType
{
    None = 0,
    ExplosionSmall = 1,
    ExplosionBig = 2,
    WeaponFire = 3,
    WeaponReload = 4,
    MGFire = 5,
    CruiseMissileEngine = 6
}
