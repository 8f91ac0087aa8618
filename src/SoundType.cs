/// <summary>
/// Default = 0, so an unset field gets the only parented type.
/// </summary>
public enum SoundType
{
    Default, //this is the only type that gets parented
    Dirt,
    Rock,
    Metal,
    Leafy,
    Water,
    Ore
}
