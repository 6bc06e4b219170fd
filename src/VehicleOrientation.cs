/// <summary>
/// Two facing values for a vehicle: Left is 0, Right is 1.
/// </summary>
public enum VehicleOrientation
{
    Left = 0,
    Right = 1
}
