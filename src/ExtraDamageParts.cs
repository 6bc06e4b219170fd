/*
 * Colliders of a part that take more (or less) damage, with their multipliers.
 */
using System;
using UnityEngine;

[Serializable]
public class ExtraDamageParts : SerializableDictionary<Collider2D, float>
{
}
