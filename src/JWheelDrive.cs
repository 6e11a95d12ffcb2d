/// <summary>
/// Three choices of driven wheels for a vehicle: front, back or all.
/// </summary>
public enum JWheelDrive { Front, Back, All }
