/*
 * Empty subclass of Additional; Driver derives from it.
 */
using UnityEngine;

public class CharacterBase : Additional {
    public CharacterBase() {

    }
}
