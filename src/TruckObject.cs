/// <summary>
/// Extends Inapp with a truck's names and image, its performance figures, the level it needs, its
/// modification types (an empty array by default) and two separate unlock flags.
/// </summary>
public class TruckObject : Inapp
{
    public string truckName = string.Empty;
    public string modelName = string.Empty;
    public string prefabName = string.Empty;
    public string image = string.Empty;
    public float maxSpeed;
    public float maxFuel;
    public float engine;
    public float gears;
    public float mass;
    public float durability;
    public int requiredLevel;
    public ModificationsTypeObject[] modifications = new ModificationsTypeObject[0];
    public bool isUnlocked;
    public bool unlocked;
}
