using UnityEngine;

// A parking slot: its GameObject carries a BoxCollider (trigger) covering the slot. While the slot is active, the
// connected trailer standing still with its root inside the collider's bounds (x/z, at the slot's height) completes it once.
public class EndMissionPoint : MonoBehaviour
{
    public enum TriggerActionTypes
    {
        NONE,
        ENTERFRONT,
        ENTERBACK
    }

    public TriggerActionTypes actionType;
    public TriggerActionTypes selectedActionType;
    public float maxSpeed = 1f;
    bool completed;

    void OnEnable()
    {
        completed = false;
    }

    void Update()
    {
        GameObject trailer = GameController.Instance.currentTrailer;
        if (completed || trailer == null || !trailer.GetComponent<Trailer>().isConnected || trailer.GetComponent<Rigidbody>().velocity.magnitude > maxSpeed)
        {
            return;
        }
        Bounds slot = GetComponent<Collider>().bounds;
        Vector3 p = trailer.transform.position;
        p.y = transform.position.y;
        if (slot.Contains(p))
        {
            completed = true;
            GameEvents.Instance.ParkingCompleted(selectedActionType);
        }
    }
}
