/*
 * Serializable base for saved world objects: an optional position, a rotation and a
 * string-to-string map of variables. When nothing was stored, the getters return defaults:
 * Vector3.zero, Quaternion.identity and an empty map.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class GameObjectData
{
	[SerializeField]
	private Nullable<Vector3> m_position;

	[SerializeField]
	private Quaternion m_rotation;

	[SerializeField]
	private Dictionary<string, string> m_variables;

	public Vector3 position
	{
		get
		{
            return (!this.m_position.HasValue) ? Vector3.zero : this.m_position.Value;
		}
		set
		{
			this.m_position = new Nullable<Vector3>(value);
		}
	}

	public Quaternion rotation
	{
		get
		{
			// Rotation counts as unset while position has never been set, so setting only rotation
			// still reads back as identity.
			return (!this.m_position.HasValue) ? Quaternion.identity : this.m_rotation;
		}
		set
		{
			this.m_rotation = value;
		}
	}

	public Dictionary<string, string> variables
	{
		get
		{
		    // A missing map yields a new empty one on each call that is not stored, so entries
		    // added to it are lost; assign through the setter instead.
		    return (this.m_variables != null) ? this.m_variables : new Dictionary<string, string>();
		}
		set
		{
            if (value ==  null) {
                this.m_variables = new Dictionary<string, string>();
            }
            else {
                // The setter keeps a copy, so later changes to the passed map do not reach this
                // object.
                this.m_variables = new Dictionary<string, string>(value);
            }
		}
	}
}
