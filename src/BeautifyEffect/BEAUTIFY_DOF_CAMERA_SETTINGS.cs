/*
 * DOF camera settings mode is Classic, at 0, or Real, at 1.
 */
namespace BeautifyEffect
{
    public enum BEAUTIFY_DOF_CAMERA_SETTINGS
    {
        Classic = 0,
        Real = 1,
    }
}
