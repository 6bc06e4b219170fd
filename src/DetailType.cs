/*
 * The lab category a part belongs to; lab data gives the number after the dot of a category ("body.0").
 */
public enum DetailType
{
    Body = 0,
    Driver = 1,
    Weapon = 2,
    Suspension = 3,
    Wheel = 4,
    Shell = 5
}
