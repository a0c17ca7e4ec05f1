/// <summary>
/// Byte-sized trail kinds; None is zero, the default for unset fields.
/// </summary>
public enum TrailType : byte { None, Rocket, Engine, Drone, Explosion }
