/*
 * Projects a Vector3 onto the ground plane, returning (x, z) as a Vector2.
 */
using UnityEngine;

public static class VectorUtils
{
    public static Vector2 xz(this Vector3 v)
    {
        return new Vector2(v.x, v.z);
    }
}
