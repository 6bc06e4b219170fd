/*
 * Where a wheel or suspension sits; lab data gives the number ("key,1" is Forward).
 */
public enum PositionType
{
    Universal = 0,
    Forward = 1,
    Backward = 2
}
