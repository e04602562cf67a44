/*
 * Shows one row of a mission-complete summary: its name and any non-zero crystals, coins and
 * experience, each with its label. A zero amount hides that value and its label, and for coins and
 * experience also their spacing.
 */
using UnityEngine;
using UnityEngine.UI;


public class SummaryItem : MonoBehaviour
{
    public UIMissionCompleted.MissionCompleteDetailsItem item;
    public Text label;
    public Text crystalsValue;
    public GameObject crystalsLabel;
    public Text expValue;
    public GameObject expLabel;
    public GameObject expSpacing;
    public Text coinsValue;
    public GameObject coinsLabel;
    public GameObject coinsSpacing;

    public void Build()
    {
        label.text = item.name;

        if(item.crystals != 0)
        {
            // The sign comes from multiplier, not from the amount: crystals 5 with multiplier -1
            // shows -5, and a multiplier of 0 also gives a minus.
            if(item.multiplier>0)
            {
                crystalsValue.text = "+" + item.crystals.ToString();
            }
            else
            {
                crystalsValue.text = "-" + item.crystals.ToString();
            }

            // Value and label are toggled together, so a hidden amount leaves no stray label.
            crystalsValue.gameObject.SetActive(true);
            crystalsLabel.SetActive(true);
        }
        else
        {
            crystalsValue.gameObject.SetActive(false);
            crystalsLabel.SetActive(false);
        }

        if(item.coins != 0)
        {
            if(item.multiplier>0)
            {
                coinsValue.text = "+" + item.coins.ToString();
            }
            else
            {
                coinsValue.text = "-" + item.coins.ToString();
            }
            
            coinsValue.gameObject.SetActive(true);
            coinsLabel.SetActive(true);
            coinsSpacing.SetActive(true);
        }
        else
        {
            coinsValue.gameObject.SetActive(false);
            coinsLabel.SetActive(false);
            coinsSpacing.SetActive(false);
        }

        if(item.exp != 0)
        {
            // Experience is shown without any sign, whatever the multiplier.
            expValue.text = item.exp.ToString();
            expValue.gameObject.SetActive(true);
            expLabel.SetActive(true);
            expSpacing.SetActive(true);
        }
        else
        {
            expValue.gameObject.SetActive(false);
            expLabel.SetActive(false);
            expSpacing.SetActive(false);            
        }
    }

}
