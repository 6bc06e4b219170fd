/*
 * Shrinks this object so its renderers fit a box given relative to its position: it applies
 * maxScale, measures the combined renderer bounds, then sets the largest uniform scale that fits,
 * clamped to minScale..maxScale.
 */
using UnityEngine;

public class BoundsLimiter : MonoBehaviour
{
    public ScaleByCanvas canvasScaler;
    public Vector2 minExtents, maxExtents;
    public float minScale, maxScale;

    [ContextMenu("Limit")]
    public void Limit()
    {
        if (canvasScaler)
        {
            canvasScaler.Scale(maxScale);
        }
        else
        {
            transform.localScale = Vector3.one * maxScale;
        }

        Renderer[] renderers = GetComponentsInChildren<Renderer>(true);
        Bounds bounds = renderers.Length > 0 ? renderers[0].bounds : new Bounds();

        foreach (var r in renderers)
        {
            bounds.Encapsulate(r.bounds);
        }

        bounds.size = bounds.size;

        float sX = bounds.extents.x * 2f;
        float sY = bounds.extents.y * 2f;

        // Each side gives 1 plus its free margin over the size measured at maxScale; e.g. size 4,
        // left edge 3 left of the pivot, limit -2: (-3+2+4)/4 = 0.75.
        float scaleX = (bounds.min.x - transform.position.x - minExtents.x + sX) / sX;
        scaleX = Mathf.Min(scaleX, (maxExtents.x - bounds.max.x + transform.position.x + sX) / sX);

        float scaleY = (bounds.min.y - transform.position.y - minExtents.y + sY) / sY;
        scaleY = Mathf.Min(scaleY, (maxExtents.y - bounds.max.y + transform.position.y + sY) / sY);

        float scale = Mathf.Clamp(Mathf.Min(scaleX, scaleY), minScale, maxScale);

        if (canvasScaler)
        {
            canvasScaler.Scale(scale);
        }
        else
        {
            transform.localScale = Vector3.one * scale;
        }
    }
}
