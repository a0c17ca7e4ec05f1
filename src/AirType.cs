/// <summary>
/// How an air unit moves (EntityProfile.airType): Hover keeps its height above ground, Flying also banks.
/// </summary>
public enum AirType
{
    None = 0,
    Hover = 1,
    Flying = 2
}
