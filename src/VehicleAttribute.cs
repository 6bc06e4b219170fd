/*
 * The names are localization keys and inspector keys: keep them.
 */
public enum VehicleAttribute
{
    Health = 0,
    Armor = 1,
    AttackSpeed = 2,
    MoveSpeed = 3,
    Weight = 4,
    ReverseSpeedMultiplier = 5,
    Evasion = 6
}
