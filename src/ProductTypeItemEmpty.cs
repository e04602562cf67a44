/*
 * Marker component with no members. JobsSingleMission finds and destroys its instances by type.
 */
using UnityEngine;

public class ProductTypeItemEmpty : MonoBehaviour 
{
}
