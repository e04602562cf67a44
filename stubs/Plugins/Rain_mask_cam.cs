// Stand-in for the rain-on-glass camera effect Rain_mask_cam: an empty behaviour that is only enabled and disabled.
using UnityEngine;

public class Rain_mask_cam : MonoBehaviour
{
}
