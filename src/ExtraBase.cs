/*
 * Base for extra parts; placeableAsWeapon lets BodySlot accept one in weapon slots.
 */
using UnityEngine;

public class ExtraBase : Additional {
    [Header("Extra")]
    public bool placeableAsWeapon;
}
