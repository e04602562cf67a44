using UnityEngine;
using UnityEngine.EventSystems;

// HUD manual gear button: a click sends its state (UP or DOWN).
public class GearShiftManual : MonoBehaviour, IPointerClickHandler
{
    public enum GearStates
    {
        UP,
        DOWN,
        FIRST
    }

    public GearStates state;

    public void OnPointerClick(PointerEventData eventData)
    {
        HudEvents.GetInstance().GearChanged(state);
    }
}
