/*
 * Charges a coin fine whenever a red light, accident or speeding event is raised, scaled by the
 * CBRadio perk factor. It also logs the fine to analytics and shows the ticket tutorial popup.
 * Subscriptions live only while the component is enabled.
 */
using UnityEngine;

public class Mandate : MonoBehaviour
{
    private void OnEnable()
    {
        TruckEvents.OnRedLightAction += PayMandateRedLight;
        TruckEvents.OnAccidentAction += PayMandateAccident;
        TruckEvents.OnSpeedExceededAction += PayMandateSpeedExceeded;
    }

    private void OnDisable()
    {
        TruckEvents.OnRedLightAction -= PayMandateRedLight;
        TruckEvents.OnAccidentAction -= PayMandateAccident;
        TruckEvents.OnSpeedExceededAction -= PayMandateSpeedExceeded;
    }

    void PayMandateRedLight()
    {
        PayCoins(700);
        MGAnalytics.getInstance().LogEvent("Fines", "Receive_Fine", "RedLight", 700);
    }
    void PayMandateAccident()
    {
        PayCoins(1500);
        MGAnalytics.getInstance().LogEvent("Fines", "Receive_Fine", "Accident", 1500);
    }
    void PayMandateSpeedExceeded()
    {
        PayCoins(500);
        MGAnalytics.getInstance().LogEvent("Fines", "Receive_Fine", "Speed_Exceeded", 500);
    }
    void PayCoins(int coins)
    {
        // The fine is negated, scaled and truncated. If the factor were 0.8, a 700 fine would
        // become -560, which AddCoins applies to the profile's coins through the ref.
        coins = (int)(-coins * Jalnovio.Singleton<GameController>.Instance.currentProfile.GetPerkFactor("CBRadio"));
        MGPaymentSystem.GetInstance().AddCoins(coins, ref Jalnovio.Singleton<GameController>.Instance.currentProfile.profileData.coins);
        TutorialManager.ShowTutorialPopup("ticket");
    }
}
