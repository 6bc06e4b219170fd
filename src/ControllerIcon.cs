/*
 * The icon a part shows on its control button.
 */
using System;
using UnityEngine;

[Serializable]
public class ControllerIcon
{
    public Sprite sprite;

    public Sprite GetSprite()
    {
        return sprite;
    }
}
