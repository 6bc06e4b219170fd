/*
 * The bench's controls: the parts of the admin car register here as they are built (each weapon,
 * the boost, the jump), so the bench can fire them.
 */
using System.Collections.Generic;

public static class AdminController
{
    public static readonly List<Additional> weapons = new List<Additional>();
    public static readonly List<ExhaustBase> accelerators = new List<ExhaustBase>();
    public static Jumper jumper;

    public static void RegisterWeapon(Additional additional)
    {
        weapons.Add(additional);
    }

    public static void RegisterAccelerator(ExhaustBase exhaust)
    {
        accelerators.Add(exhaust);
    }

    public static void RegisterJumper(Jumper jumper)
    {
        AdminController.jumper = jumper;
    }
}
