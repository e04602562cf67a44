/*
 * A ScriptableObject asset holding only a trailer's prefab name, empty by default.
 */
using UnityEngine;

public class TrailerObject : ScriptableObject
{
    public string prefabName = string.Empty;
}
