/// <summary>
/// Layer indices 0-31, not masks; a LayerMask needs 1 &lt;&lt; Player, which is 256.
/// </summary>
public static class UsedLayers
{
    public const int Default = 0; //do not use
    public const int Player = 8;
    public const int Interactable = 11;
    public const int CSG = 12; //do not use - future UI string name that technically lets us remove the CSG layer
    public const int Constructable = 21;
    public const int PlayerIgnoredDestructible = 25;
    public const int Snap = 26;
    public const int Destructible = 29;
}
