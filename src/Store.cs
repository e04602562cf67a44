/// <summary>
/// Lists three stores as enum values, numbered 0 to 2 in order.
/// </summary>
public enum Store
{
    GooglePlay,
    AppStore,
    Amazon
}
