/// <summary>
/// Contract for objects that return a float from Scan and report whether they were already scanned.
/// </summary>
public interface IScannable
{
    public float Scan(bool isScanning);
    public bool HasAlreadyBeenScanned();
}
