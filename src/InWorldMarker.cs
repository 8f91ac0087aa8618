/*
 * Shows a world-space marker for a loot point and keeps it readable from the player's camera.
 * UpdateVisuals is called from outside with the point's state and a loot timer. It picks which of
 * three child objects is active and fills the matching progress image. Every LateUpdate the marker
 * is turned to face away from the camera, scaled with distance and faded by distance.
 */
using UnityEngine;
using UnityEngine.UI;

public class InWorldMarker : MonoBehaviour
{
    [SerializeField] float _fadeLength = 5f;
    [SerializeField] float _fadeOffset = 10f;
    [SerializeField] float _initialDistance = 5f;
    [Tooltip("Stop scaling the UI once the player is closer than this")]
    [SerializeField] float _minDistance = 20f;

    float _scaleFactor = 1f;

    [Header("UI")]
    [SerializeField] CanvasGroup _canvasGroup = null;

    [Header("Gameplay Setup")]
    [SerializeField] GameObject _showWhenLootAvailable = null;
    [SerializeField] GameObject _showWhenLootRespawning = null;
    [SerializeField] GameObject _showWhenLootBeingStolen = null;
    [SerializeField] Image lootProgressImage;
    [SerializeField] Image pointsProgressImage;

    public void UpdateVisuals(ref NexusInstance nexusInstance, float lootTimer)
    {
        bool respawned = nexusInstance._hasPoints;
        // Any positive timer counts as stealing. The timer is also used directly as a fill amount,
        // so it is read as a 0..1 fraction.
        bool beingStolen = lootTimer > 0f;
        
        _showWhenLootAvailable.SetActive(respawned && !beingStolen);
        _showWhenLootRespawning.SetActive(!respawned);
        _showWhenLootBeingStolen.SetActive(respawned && beingStolen);

        // Stealing wins over respawning, and at most one progress image is updated per call. When
        // loot is simply available, neither image is touched.
        if(beingStolen)
        {
            lootProgressImage.fillAmount = lootTimer;
            return;
        }

        if(!respawned)
        {
            pointsProgressImage.fillAmount = nexusInstance.NormalisedPointsTimer;
            return;
        }
    }

    void Awake()
    {
        // The authored x scale is captured once, so the distance scaling multiplies the prefab's
        // own size instead of replacing it.
        _scaleFactor = transform.localScale.x;
    }

    void LateUpdate()
    {
        // Skips the whole update while no player exists, since the camera position comes from it.
        if (Player.instance == null)
        {
            // Some scenes don't have a player
            return;
        }

        Vector3 forward;
        {
            Vector3 camPos = Player.instance.cam.transform.position;
            Vector3 markerPos = transform.position;
            forward = markerPos - camPos;
        }

        float distance = forward.magnitude;

        transform.rotation = Quaternion.LookRotation(forward);
        // Distance is clamped from below by _minDistance before dividing by _initialDistance. With
        // the defaults 20 and 5, any distance up to 20 gives 4× the authored scale, and 40 gives
        // 8×.
        transform.localScale = Vector3.one * (Mathf.Max(distance, _minDistance) / _initialDistance * _scaleFactor);
        // With the defaults, alpha is 0 at 5 units or closer, 0.5 at 7.5, and 1 from 10 units on,
        // so near markers fade out.
        _canvasGroup.alpha = Mathf.InverseLerp(_fadeOffset - _fadeLength, _fadeOffset, distance);
    }
}
