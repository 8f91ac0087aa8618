using UnityEngine;

/// <summary>
/// A box zone that picks a playlist while the camera is inside it.
/// </summary>
public class PlaylistZone : MonoBehaviour, System.IComparable<PlaylistZone>
{
    #region Variables

    [SerializeField] private int _priority;

    public int priority => _priority;

    [SerializeField] private AudioZone zone;
    public Playlist playlist;

    #endregion

    #region Private Methods

    protected void Start()
    {
        DJManager.instance.RegisterPlaylistZone(this);
    }

    #endregion

    #region Interface Methods

    /// <summary>
    /// Compares the priorities of two playlist zones.
    /// </summary>
    /// <param name="other">The other play list zone to which this current playlist zone should be compared.</param>
    /// <returns>Returns 1 if other is null or other priority is less than this priority. Returns -1 if other priority
    /// is greater. Returns 0 if other priority is equal to this priority.</returns>
    public int CompareTo(PlaylistZone other)
    {
        if (other == null)
        {
            return 1;
        }

        // Ascending by priority, so lower values sort first and are picked by the DJ manager.
        return priority.CompareTo(other.priority);
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// True when the point lies inside the zone's unit cube, scaled and rotated by the zone's
    /// transform.
    /// </summary>
    public bool InBounds(Vector3 playerPos)
    {
        Vector3 local = zone.transform.InverseTransformPoint(playerPos);
        // Strict bounds, so a point exactly on a face counts as outside.
        return WELVEREL_Utils.Abs(local.x) < 0.5f && WELVEREL_Utils.Abs(local.y) < 0.5f && WELVEREL_Utils.Abs(local.z) < 0.5f;
    }

    #endregion
}
