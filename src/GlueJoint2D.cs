/*
 * Keeps its object stuck to a target body: each physics step it follows the target's position.
 */
using UnityEngine;

public class GlueJoint2D : MonoBehaviour
{
    public Rigidbody2D target;

    void FixedUpdate()
    {
        if (target)
        {
            transform.position = target.transform.position;
        }
    }
}
