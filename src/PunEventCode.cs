/*
 * Photon event codes. The parts also raise 0 (shot), 2 (harpoon attach), 4 (damage number) and 6 (slider) as bare numbers.
 */
public enum PunEventCode : byte
{
    Use = 8
}
