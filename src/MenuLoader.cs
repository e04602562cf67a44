/*
 * Raises the menu-loaded event on the GameEvents singleton when this object starts.
 */
using UnityEngine;

public class MenuLoader : MonoBehaviour
{
	void Start()
    {
    	Jalnovio.Singleton<GameEvents>.Instance.MenuLoaded();
    }
}
