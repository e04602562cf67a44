/*
 * One entry in the workshop's modification list. Build shows the modification's name, stars and
 * level, picks its atlas sprite, and looks up the current truck's matching ModData to set the lock
 * display. It runs again on every payment success while enabled, so the lock state refreshes after
 * a purchase. Turning the toggle on passes mod and the ModData found by Build to the workshop.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalnovio;
[RequireComponent(typeof(RectTransform), typeof(LayoutElement))]
public class WorkshopSingleItem : MonoBehaviour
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
    public ModificationsObject mod;
    public ModData modData;

    public Text typeName;
    public GameObject lockIcon;
    public GameObject lockBar;
    public Image image;
    public Toggle toggle;
    public Animator animator;

    [Header("Links")]
    public Text modName;
    public Text modLevel;
    public Text modGold;
    public Image coinIcon;
    public Image goldIcon;

    [Header("Prametrs")]
    public int requiredLevel;
    public int requiredGold;
    public int requiredMoney;

    public void ToggleChanged()
    {
        if (toggle.isOn)
        {
            workshop.SelectItem(mod, modData);
        }

        animator.SetBool("IsActive", toggle.isOn);
    }

    public void Build()
    {
        modName.text = mod.modificationName;
        modGold.text = mod.stars.ToString();
        modLevel.text = mod.level.ToString();

        Sprite sprite = SpritesAtlas.GetInstance().GetSprite("ImagesAtlas/images_atlas", mod.imageName);

        if (sprite == null)
        {
            // The atlas must hold a sprite named none, because the sprite's size is read next
            // without a null check.
            sprite = SpritesAtlas.GetInstance().GetSprite("ImagesAtlas/images_atlas", "none");
        }

        image.sprite = sprite;
        image.GetComponent<RectTransform>().SetSize(sprite.rect.size);

        // Set if locked
        foreach (ModData modEntry in GameController.Instance.currentProfile.trucks
                 [GameController.Instance.currentProfile.profileData.currentTruck]
                 .mods)
        {
            // Matching is by modification name. The first match stores modData, sets the lock from
            // unlocked and ends the loop.
            if (modEntry.modObject != null && modEntry.modObject.modificationName == mod.modificationName)
            {
                modData = modEntry;
                if (modEntry.modObject.unlocked)
                {
                    lockIcon.SetActive(false);
                    lockBar.SetActive(false);
                }
                else
                {
                    lockIcon.SetActive(true);
                    lockBar.SetActive(true);
                }
                break;
            }
            else
            {
                // Non-matching entries clear the lock, so with no match the item shows as
                // unlocked. An empty mods list leaves the lock display as it was.
                lockIcon.SetActive(false);
                lockBar.SetActive(false);
            }
        }
    }
}
