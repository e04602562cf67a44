/*
 * One entry in the workshop's list of modification types. Build sets the label and the atlas
 * sprite, and it runs again on each payment success while enabled. Turning the toggle on selects
 * modType in the workshop.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalnovio;

[RequireComponent(typeof(RectTransform), typeof(LayoutElement))]
public class WorkshopSingleItemType : MonoBehaviour
{

    void OnEnable()
    {
        MGPaymentSystem.OnPaymentSuccess += Build;
    }

    void OnDisable()
    {
        MGPaymentSystem.OnPaymentSuccess -= Build;
    }
    public UIGarage garage;
    public UIWorkshop workshop;
    public ModificationsTypeObject modType;
    public Text typeName;
    public GameObject lockIcon;
    public GameObject lockBar;
    public Image image;
    public Animator animator;
    public Toggle toggle;

    [Header("Links")]
    public Text modName;

    public void ToggleChanged()
    {
        if (toggle.isOn)
        {
            workshop.SelectModType(modType);
        }

        animator.SetBool("IsActive", toggle.isOn);
    }

    public void Build()
    {
        // typeNameText takes precedence, and typeName is used only when typeNameText is empty.
        if (modType.typeNameText == string.Empty)
        {
            modName.text = modType.typeName;
        }
        else
        {
            modName.text = modType.typeNameText;
        }

        Sprite sprite = SpritesAtlas.GetInstance().GetSprite("ImagesAtlas/images_atlas", modType.imageName);

        if (sprite == null)
        {
            // Falls back to the atlas sprite named none, which must exist because its size is read
            // next.
            sprite = SpritesAtlas.GetInstance().GetSprite("ImagesAtlas/images_atlas", "none");
        }

        image.sprite = sprite;
        image.GetComponent<RectTransform>().SetSize(sprite.rect.size);
    }
}
