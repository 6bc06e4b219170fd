/*
 * Overwrites this object's rotation with fixed Euler angles in LateUpdate, after Update-driven
 * changes, in world or local space.
 */
using UnityEngine;

public class RotationKeeper : MonoBehaviour
{
    public Vector3 rotation;
    public bool worldSpace = true;

    void LateUpdate()
    {
        if (worldSpace)
        {
            transform.rotation = Quaternion.Euler(rotation);
        }
        else
        {
            transform.localRotation = Quaternion.Euler(rotation);
        }
    }
}
