/*
 * Scales an object shown on a canvas (a car preview) by the canvas's scale factor times the scale asked for.
 */
using UnityEngine;

public class ScaleByCanvas : MonoBehaviour
{
    public Canvas canvas;

    public void Scale(float scale)
    {
        float factor = canvas ? canvas.scaleFactor : 1f;
        transform.localScale = Vector3.one * scale * factor;
    }
}
