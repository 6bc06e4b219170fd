/*
 * Forwards 2D trigger and collision entries on this object to an Additional, taken from its own
 * field or, when that is unset, looked up through the chain of parent translaters.
 */
using UnityEngine;

public class CollisionTranslater : MonoBehaviour
{
    public CollisionTranslater parent;
    public Additional additional;

    public virtual void OnTriggerEnter2D(Collider2D other)
    {
        Additional add = GetAdditional();

        if (add)
        {
            add.OnEnterTrigger(other);
        }
    }

    public virtual void OnCollisionEnter2D(Collision2D collision)
    {
        Additional add = GetAdditional();

        if (add)
        {
            add.OnEnterCollision(collision);
        }
    }

    /// <summary>
    /// Walks up parent links to the nearest set Additional and returns null when no link in the
    /// chain has one.
    /// </summary>
    public Additional GetAdditional()
    {
        if (additional)
        {
            return additional;
        }
        else if (parent)
        {
            return parent.GetAdditional();
        }

        return null;
    }
}
