/*
 * UI box that offers a coin pack bought with stars and starts the purchase when clicked. OnEnable
 * copies the pack name, star price text and quantity text from product into its labels. A click
 * calls BuyProduct, which passes the product, its star price, this GameObject and the profile's
 * star balance by reference to MGPaymentSystem. PurchaseSuccessful adds product.quantity coins and
 * autosaves the current profile.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Jalnovio;

public class CoinBox : MonoBehaviour, IPointerClickHandler
{
	public Inapp product;

	public GameObject buyButton;

	public Text coinsToBuy;

	public Text buyPriceStars;

	public Text boxTitle;

    public Color activeColor;

    public Color inactiveColor;


	private void Awake()
	{
	}

	private void OnEnable()
	{
		this.boxTitle.text = this.product.packName;
		this.buyPriceStars.text = this.product.starPriceText;
		this.coinsToBuy.text = this.product.quantityText;
	}

    private void RefreshData ()
    {
        // Equal balance counts as affordable: 5 stars against a price of 5 shows activeColor.
        if (Singleton<GameController>.Instance.currentProfile.profileData.stars >= product.starPrice)
        {
            this.buyPriceStars.color = activeColor;
        }
        else
        {
            this.buyPriceStars.color = inactiveColor;
        }
    }
	
    private void BuyProduct()
    {
        Debug.Log("CoinBox.BuyProduct");
        // stars is passed by ref so the payment system can change the profile's field itself
        // instead of a copy.
        MGPaymentSystem.GetInstance().BuyItem(this.product, this.product.starPrice, base.gameObject, ref Singleton<GameController>.Instance.currentProfile.profileData.stars, "Crystals");
    }

	private void PurchaseSuccessful()
	{
		MGPaymentSystem.GetInstance().AddCoins(this.product.quantity, ref Singleton<GameController>.Instance.currentProfile.profileData.coins);
		// Saving right after adding coins writes the new balance to disk as an AUTOSAVE.
		Profiles.GetInstance().SaveProfile(Singleton<GameController>.Instance.currentProfile, Profiles.SaveType.AUTOSAVE);
	}

    private void PurchaseFailed()
    {
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        this.BuyProduct();
    }

}
