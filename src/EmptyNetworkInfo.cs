/// <summary>
/// Serializable action payload whose ProcessOnClient has an empty body, so clients apply nothing.
/// </summary>
[System.Serializable]
public class EmptyNetworkInfo : NetworkActionInfo
{
    public override void ProcessOnClient()
    {
    }
}
