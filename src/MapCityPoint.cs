/*
 * Colours a city marker on the map: when a city is selected, the sprite and label turn the active
 * colour for this marker's city and grey for every other.
 */
using UnityEngine;

public class MapCityPoint : MonoBehaviour
{
    public CityObject mapCityOpbject;
    public SpriteRenderer sprite;
    public SpriteRenderer cityName;
    /// <summary>
    /// Components are divided by 255 to give Unity's 0 to 1 colour range.
    /// </summary>
    public Color activeItemColor = new Color(229f/255f, 156f / 255f, 0f/255f);
    public Color inactiveItemColor = new Color(153f / 255f, 153f / 255f, 153f / 255f);

    private void Awake()
    {
        // Markers start grey until a selection event arrives.
        sprite.color = cityName.color = inactiveItemColor;
    }

    private void OnEnable()
    {
        UIJobs.OnSelectCity += CitySelected;
    }
    private void OnDisable()
    {
        UIJobs.OnSelectCity -= CitySelected;
    }
    private void CitySelected(CityObject city)
    {
        if (city == mapCityOpbject)
        {
            sprite.color = cityName.color = activeItemColor;
        }
        else
        {
            sprite.color = cityName.color = inactiveItemColor;
        }
    }
}
