/*
 * Draws a two-point line between two transforms every frame and stretches the texture to their
 * distance. Disconnect swaps the end for a small free physics body, so the line trails a falling
 * loose end.
 */
using UnityEngine;

public class Chain : MonoBehaviour {
    public LineRenderer line;
    public Transform start;
    public Transform end;

    bool inited;
    bool detached;

    public void Init (Transform start, Transform end) {
        this.start = start;
        this.end = end;
        inited = true;
    }

    void Update () {
        if (inited) {
            line.SetPosition(0, start.position);
            line.SetPosition(1, end.position);
            // The texture's x scale equals the world distance; a 2.5 unit gap gives a scale of
            // 2.5.
            line.material.mainTextureScale = new Vector2(Vector3.Distance(start.position, end.position), 1);
        }
    }

    public void Disconnect () {
        // The detached flag ensures repeated calls create only one loose body, a tiny collider on
        // the "Destroyed Details" layer.
        if (!detached) {
            detached = true;
            Transform t = new GameObject().transform;
            t.position = end.position;
            t.gameObject.AddComponent<Rigidbody2D>();
            t.gameObject.SetLayer(LayerMask.NameToLayer("Destroyed Details"));
            var col = t.gameObject.AddComponent<CircleCollider2D>();
            col.radius = 0.02f;
            end = t;
        }
    }
}
