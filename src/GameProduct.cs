/// <summary>
/// In-app product type that adds a unit label to the Inapp fields.
/// </summary>
public class GameProduct : Inapp
{
    public string unit;
}
