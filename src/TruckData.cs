/*
 * Serializable state of an owned truck on top of GameObjectData's pose: its TruckObject, damage
 * and performance stats, texture, fuel, availability and installed mods. The image property builds
 * a sprite from texture on demand and rebuilds it whenever texture changes. GetCurrentFuel turns
 * currentFuel into a whole percentage of maxFuel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Jalnovio;

[Serializable]
public class TruckData : GameObjectData
{
	private TruckObject m_truckObject;

	public int damage;

	public float maxSpeed;

	public float maxFuel;

	public float engine;

	public float gears;

	public float mass;

	public float durability;

    public Texture2D texture;

    private Sprite m_image;

	[SerializeField]
	private float m_currentFuel;

	/// <summary>
	/// AssistantData.FreeTruck sets this back to true.
	/// </summary>
	public bool isAvailable = true;

    public List<ModData> mods = new List<ModData>();

	public TruckData()
	{
	}

	public TruckData(TruckObject vo)
	{
		this.truckObject = vo;
	}

	public TruckObject truckObject
	{
		get
		{
			return this.m_truckObject;
		}
		set
		{
			this.m_truckObject = value;
		}
	}

    public Sprite image
    {
        get
        {
            // The cached sprite is rebuilt only when texture has been swapped; it uses the whole
            // texture, a centred pivot and 100 pixels per unit.
            if (m_image == null || m_image.texture != texture) m_image = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100);
            return m_image;
        }
    }

	public int GetCurrentFuel()
	{
		// The percentage is truncated: 37.9 of 50 gives 75.
		return (int)(this.currentFuel / this.maxFuel * 100f);
	}

	public float currentFuel
	{
		get
		{
			return this.m_currentFuel;
		}
		set
		{
			this.m_currentFuel = value;
		}
	}
}
