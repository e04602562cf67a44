/*
 * Saved state of one truck modification: use flag, its ModificationsObject, truck number, colours
 * and truck name, plus GameObjectData's pose and variables.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ModData : GameObjectData
{
	public bool use;

    public ModificationsObject modObject;

    public int truckNum;

    public List<Color> colors = new List<Color>();

    public string truckName = string.Empty;

    public ModData()
    {
    }

    public ModData(ModificationsObject vo)
    {
        this.modObject = vo;
    }
}
