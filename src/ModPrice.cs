/*
 * Computes the unlock level and the coin or diamond price of a truck modification from its index
 * in its type's modification list, whether that type is important, the truck number and the truck
 * price. OrangeTable holds percentage ranges that shrink as truckNo grows. GetMieszaczFactor picks
 * a fixed percentage inside a range from the first two characters of the type name, so one mod
 * type always gets the same factor. Prices are rounded down to whole hundreds, and the coin price
 * is also scaled by the profile's Discount perk factor.
 */
using UnityEngine;
using Jalnovio;

public static class ModPrice
{

    /// <summary>
    /// Ranges for truck 1; for truck n the lev1 and notImportant bounds drop by n-1 and the lev2
    /// bounds by 2(n-1), so truck 3 gives lev1 17..25.
    /// </summary>
    private class OrangeTable {
        public int lev1min = 19;
        public int lev1max = 27;
        public int lev2min = 119;
        public int lev2max = 127;
        public int notImportantMin = 14;
        public int notImportantMax = 18;

        public OrangeTable (int truckNo) {
            if (truckNo == 1) {
                return ;
            }
            truckNo --;
            lev1min -= truckNo;
            lev1max -= truckNo;
            lev2min -= truckNo * 2;
            lev2max -= truckNo * 2;
            notImportantMin -= truckNo;
            notImportantMax -= truckNo;
        }

        public void Show() {
            Debug.Log("Mysterious Orange Table: \n" + lev1min + " " + lev1max + " / " + lev2min + " "
                       + lev2max + " / " + notImportantMin + " " + notImportantMax);
        }
    }

    public static int GetUnlockLevel (int truckNo, ModificationsObject mod) {
        int oldLevel = 1;
        int total = 0;
        // Each earlier truck adds a step that grows by one and is capped at 5: truckNo 4 gives
        // 2+3+4 = 9, and truckNo 1 gives 0.
        for (int i = 1; i < truckNo; i++) {
            if ((++ oldLevel) > 5) {
                oldLevel = 5;
            }
            total += oldLevel;
        }
        int modLevel = ModPrice.GetModLevel(mod);
        // Mods of an important type unlock one level later than others at the same index.
        if (mod.type.isImportant)
        {
            modLevel ++;
        }
        return total + modLevel;
    }

    public static int GetModLevel (ModificationsObject mod) {
        ModificationsTypeObject type = mod.type;
        // The level is the mod's index in its type's array, matched by name, so the first mod has
        // level 0.
        for (int i = 0; i < type.modifications.Length; i++) {
            if (mod.name == type.modifications[i].name) {
                Debug.Log("Mod level: " + i);
                return i;
            }
        }
        // When no name matches, an error is logged and level 1 is used.
        Debug.LogError("O w dupke, problem z modem");
        return 1;
    }

    public static int GetModPriceWithoutDicscount (ModificationsObject mod, int truckNo, int truckPrice)
    {
		int mod_level = ModPrice.GetModLevel(mod);
		ModPrice.OrangeTable orangeTable = new ModPrice.OrangeTable(truckNo);
		float num;
		if (mod.type.isImportant)
		{
            // The base price is a percentage of the truck price, floored: factor 20 and truck
            // price 50000 give 10000.
            num = Mathf.Floor((float)ModPrice.GetMieszaczFactor(orangeTable.lev1min, orangeTable.lev1max, mod) / 100f * (float)truckPrice);
		}
		else
		{
            num = Mathf.Floor((float)ModPrice.GetMieszaczFactor(orangeTable.notImportantMin, orangeTable.notImportantMax, mod) / 100f * (float)truckPrice);
		}
		// Each level from 2 upward multiplies by a factor in 117..124, so the increase compounds;
		// levels 0 and 1 keep the base price.
		for (int i = 2; i <= mod_level; i++)
		{
			num = (float)ModPrice.GetMieszaczFactor(117, 125, mod) / 100f * num;
		}
		return ModPrice.Ceil(num);
    }

    public static int GetModPrice(ModificationsObject mod, int truckNo, int truckPrice)
    {
        int price = ModPrice.GetModPriceWithoutDicscount(mod, truckNo, truckPrice);
        // The Discount factor scales the undiscounted price, which is then rounded down to
        // hundreds again.
        return ModPrice.Ceil((float)price * Singleton<GameController>.Instance.currentProfile.GetPerkFactor("Discount"));
    }

	public static int GetModDiamondPrice(ModificationsObject mod, int truckNo, int truckPrice)
	{
		// The diamond price is the undiscounted coin price over 1500, rounded up: 10000 gives 7.
		return Mathf.CeilToInt((float)ModPrice.GetModPriceWithoutDicscount(mod, truckNo, truckPrice) / 1500f);
	}

    private static int Ceil(float price)
    {
        // Rounds down to a whole hundred, toward zero: 12345.6 becomes 12300.
        return (int)(price / 100f) * 100;
    }

	private static int GetMieszaczFactor(int min, int max, ModificationsObject mod)
	{
        string modTypeName = mod.type.name.ToString();
        // The type name needs at least two characters; their codes are summed and reduced modulo
        // max-min, so the result lies in [min, max-1]: "AB" is 65+66 = 131, and with 19..27 that
        // gives 131 % 8 + 19 = 22.
        int b = modTypeName[0] + modTypeName[1];
		b %= max - min;
		return b + min;
	}

	public static void TestOrangeTable()
	{
		// Logs the tables for trucks 1 to 8.
		for (int i = 1; i <= 8; i++)
		{
			ModPrice.OrangeTable orangeTable = new ModPrice.OrangeTable(i);
			orangeTable.Show();
		}
	}
}
