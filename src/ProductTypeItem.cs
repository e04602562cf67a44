/*
 * Holds the icon, the perk-level star images and related references for one perk slot.
 */
using UnityEngine;
using UnityEngine.UI;

public class ProductTypeItem : MonoBehaviour 
{
    public UnityEngine.UI.Image image;
    public Image[] levelOfPerk;
    public GameObject opacity;
    public ProductTypeObject type;
}
