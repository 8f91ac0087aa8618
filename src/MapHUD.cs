/*
 * Shows the map HUD once its dependencies exist. The canvas is disabled in Awake. LateUpdate then
 * waits until the player, the UI manager and its map menu all exist, and runs Init a single time.
 * Init caches the map camera and registers the top-level rect, after which the camera and canvas
 * are switched on.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class MapHUD : MonoBehaviour
{
    [SerializeField] Canvas myCanvas;
    [SerializeField] ResourceInfo sonarMapInfo;
    [SerializeField] RectTransform topLevelRect;

    private bool wasOn = false;
    private bool _hasInit = false;
    private Camera _mapCamera;

    private void Init()
    {
        _hasInit = true;
        _mapCamera = UIManager.instance.mapMenu.GetMapCamController().cam;
        UIManager.instance.RegisterHudTopLevelRect(topLevelRect);
    }

    private void Awake()
    {
        myCanvas.enabled = false;
    }

    private void LateUpdate()
    {
        // The _hasInit check keeps Init and the enabling step to one run, even though LateUpdate
        // keeps polling every frame.
        if (Player.instance != null && UIManager.instance != null && UIManager.instance.mapMenu != null && !_hasInit)
        {
            Init();
            _mapCamera.enabled = true;
            myCanvas.enabled = true;
        }
    }
}
