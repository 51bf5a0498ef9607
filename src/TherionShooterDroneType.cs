/// <summary>
/// Drone kinds: None, Health or PowerUp, with None as the zero default.
/// </summary>
public enum TherionShooterDroneType
{ 
    None,
    Health,
    PowerUp
}
