/*
 * Shows a 0-to-1 fill level by scaling an assigned Transform's local Y, leaving X and Z untouched.
 */
using UnityEngine;
public class Meter3D : MonoBehaviour
{
    public float fill
    {
        get => _fill;
        set
        {
            // Out-of-range values clamp, so 1.4 becomes 1 and -0.2 becomes 0.
            _fill = Mathf.Clamp01(value);
            t.localScale = new Vector3(t.localScale.x, fill, t.localScale.z);
        }
    }
    [Range(0, 1f)] private float _fill = 1f;
    [SerializeField] private Transform t;
}
