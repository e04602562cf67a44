/*
 * A serializable delivery mission record: deadlines, profit, trailer and product, distance and
 * destination, saved trailer state, and owner ids. Clone copies it member by member. cancelPenalty
 * and isLocked are computed on each read, the latter from tutorial progress and the current
 * profile's perks.
 */
using UnityEngine;

[System.Serializable]
public class MissionDataObject
{
    /// <summary>
    /// Member-wise copy of every declared field.
    /// </summary>
    public MissionDataObject Clone()
    {
        return new MissionDataObject()
        {
            expiresAt = expiresAt,
            deliveryAt = deliveryAt,
            profit = profit,
            trailer = trailer,
            product = product,
            distance = distance,
            destination = destination,
            isSaved = isSaved,
            used = used,
            missionDriveTime = missionDriveTime,
            missionPoint = missionPoint,
            trailerPosition = trailerPosition,
            trailerRotation = trailerRotation,
            trailerDamage = trailerDamage,
            isTrailerConnected = isTrailerConnected,
            isAccepted = isAccepted,
            profileId = profileId,
            truckId = truckId,
            isTutorial = isTutorial,
        };
    }

    public int expiresAt;

    public int deliveryAt;

    public int profit = 0;
    public TrailerObject trailer;
    public ProductObject product;
    public int distance = 0;
    public MissionsPointObject destination;
    public bool isSaved = false;
    public bool used = false;
    public int missionDriveTime = 0;
    public MissionsPointObject missionPoint;

    public Vector3 trailerPosition;
    public Quaternion trailerRotation;
    public int trailerDamage = 0;
    public bool isTrailerConnected = false;

    /// <summary>
    /// One and a half times profit, truncated: a profit of 333 gives 499.
    /// </summary>
    public int cancelPenalty
    {
        get
        {
            return (int)(profit * 1.5f);
        }
    }

    /// <summary>
    /// Checks run in order. Until the tutorial unlocks missions, only tutorial missions are open.
    /// After that, a mission is locked if any non-null product type has perk level 0 under its
    /// name. A mission is also locked if its distance is strictly above the long-haul threshold
    /// while the LongHaul perk is at 0.
    /// </summary>
    public bool isLocked
    {
        get
        {
            if (TutorialManager.AreMissionsUnlocked() == false)
            {
                return !isTutorial;
            }
            foreach (ProductTypeObject productType in product.productType)
            {
                if (productType != null)
                {
                    int perk = Jalnovio.Singleton<GameController>.Instance.currentProfile.GetPerkLevel(productType.name);
                    if (perk == 0)
                    {
                        return true;
                    }
                }
            }
            if (distance > Jalnovio.Singleton<GameController>.Instance.LongHaulPerkDistance)
            {
                int perk = Jalnovio.Singleton<GameController>.Instance.currentProfile.GetPerkLevel("LongHaul");
                if (perk == 0)
                {
                    return true;
                }
            }
            return false;
        }
    }

    public int truckId = -1;
    public string profileId = null;
    public bool isAccepted = false;

    public bool isTutorial = false;
}
