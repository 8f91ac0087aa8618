/*
 * Root of the local player, holding references to its subsystems, cameras and controllers and
 * exposing itself through a static instance set in Awake. Awake also detaches the UI camera,
 * disables the still camera and fills the inventory with defaults. Init places the first-person
 * controller at the spawn point GameState picks, then initialises crafting, props, UI and the
 * camera controller. DestroyPlayer tears down the player and the objects registered with it.
 */
using FluffyUnderware.Curvy;
using FluffyUnderware.DevTools;
using PropStreaming;
using System.Collections.Generic;
using UnityEngine;

//instances
public class Player : MonoBehaviour
{
    //static instance
    private static Player _instance;
    /// <summary>
    /// Overwritten by every Awake and cleared only by DestroyPlayer on the same instance.
    /// </summary>
    public static Player instance => _instance;
    /// <summary>
    /// Forwards to data, so data must be assigned before this is read.
    /// </summary>
    public PlayerInventory inventory => data.inventory;
    //
    public PlayerInteraction interaction;
    public PlayerData       data;
    public PlayerCrafting   crafting;
    public PlayerEquipment  equipment;
    public PlayerAudio      audio;
    public PlayerToolbar    toolbar;
    public PlayerOmniseeker omniseeker;

    //cams
    public Camera cam;
    public Camera drawOverCam;

    //controllers
    public PlayerFirstPersonController      fpcontroller;
    public FirstPersonCameraController      camController;
    
    public PlayerIK                         ik;
    public PlayerBuilder                    builder;
    public PlayerCheats                     cheats;
    public PlayerInspector                  inspector;

    //manager objects
    public DJManager                        djManager;
    public OverlayModeManager               overlayMode;

    [System.NonSerialized]
    public List<GameObject> toCleanupOnExit = new List<GameObject>();

    private void Awake()
    {
        _instance = this;

        // UI parent never needs to be on player
        uiCamera.transform.SetParent(null);

        //clear out the current stillcam state
        stillCam.enabled = false;

        //create an empty inventory and populate it with default items from settings
        data.inventory.InitWithDefaultSettings();
    }

    public Transform uiParent;
    public Camera uiCamera;
    public MapCameraController mapCam;
    public Camera upgenMaskCam;
    public Camera upGradientCam;
    public Camera outlineCam;
    public Camera armsCam;
    public Camera stillCam;
    public OutlinePostProcess outlinePrePassCam;
    public AltInputHandler altPlayerInput;
    public NetworkedPlayer networkedPlayer;

    public PlayerFog playerFog;

    public void Init()
    {
        //set his pos
        PlayerSpawnInfo spawnInfo = GameState.instance.GetSpawnInfoClosestToPlayer();
        fpcontroller.transform.position = spawnInfo.pos;
        //set his rot
        fpcontroller.camController.SlamToEulerRotation(spawnInfo.rot.eulerAngles);
        fpcontroller.camController.SetStartingValues(spawnInfo.rot.eulerAngles);

        crafting.Init(inventory, true);
        PropManager.instance.Init();

        // UI initialisation is skipped when no UIManager exists.
        if (UIManager.instance != null)
        {
            UIManager.instance.Init();
        }

        camController.Init();
    }

    public void DestroyPlayer()
    {
        if(PropManager.instance != null)
        {
            PropManager.instance.ResetForGameClose();
        }

        //cam
        Destroy(fpcontroller.gameObject);
        // Unity defers Destroy to the end of the frame, so everything below still runs after the
        // player's own GameObject is queued.
        Destroy(cam.gameObject);

        //camera
        Destroy(uiCamera.gameObject);

        //self
        Destroy(gameObject);

        //clean up other objects
        foreach(GameObject go in toCleanupOnExit)
        {
            // Destroyed Unity objects compare equal to null, so entries that are already gone are
            // skipped too.
            if(go == null)
            {
                continue;
            }

            Destroy(go);
        }

        ConveyorResourceManager crm = ConveyorResourceManager.instance;
        if(crm != null && crm.gameObject != null)
        {
            crm.Reset();
        }

        //keep around network graph for rest of app
        CurvyGlobalManager cgm = CurvyGlobalManager.Instance;
        if (cgm != null)
        {
            // The spline manager survives later scene loads.
            DontDestroyOnLoad(cgm.gameObject);
        }

        // Clears the static reference only if no newer player has replaced it.
        if( _instance == this )
        {
            _instance = null;
        }
    }
}
