/// <summary>
/// Byte-sized port update level: None, Partial or Full, valued 0 to 2.
/// </summary>
public enum PortTypesUpdate : byte
{
    None = 0,
    Partial = 1,
    Full = 2,
}
