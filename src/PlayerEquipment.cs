/*
 * Keeps the player's inspector-assigned tool references and a lookup of registered Equipment keyed
 * by ResourceInfo. Each LateUpdate it sends use-button input to the toolbar's selected equippable
 * item. Equipment must be passed to RegisterEquipment before the GetEquipment and GetAllEquipment
 * lookups can return it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public class PlayerEquipment : MonoBehaviour
{
  /// <summary>
  /// Holds one Equipment per ResourceInfo key, filled only through RegisterEquipment.
  /// </summary>
  private Dictionary<ResourceInfo, Equipment> equipmentLookup = new Dictionary<ResourceInfo, Equipment>();

  [Space(10)]
  [SerializeField] private Jetpack _jetpack;
  public Jetpack jetpack { get { return _jetpack; } }

  [SerializeField] private GameObject _scanVFXPrefab;
  public GameObject scanVFXPrefab { get { return _scanVFXPrefab; } }

  [Space(10)]
  [SerializeField] private Pickaxe _pickaxe;
  public Pickaxe pickaxe { get { return _pickaxe; } }

  [Space(10)]
  [SerializeField] private Stilts _stilts;
  public Stilts hoverPack { get { return _stilts; } }

  [Space(10)]
  [SerializeField] private PersonalVehicle _vehicle;
  public PersonalVehicle vehicle { get { return _vehicle; } }

  [Space(10)]
  [SerializeField] private LaserGun _laserGun;
  public LaserGun laserGun { get { return _laserGun; } }

  [Space(10)]
  [FormerlySerializedAs("_skyHook")]
  [SerializeField] private RailRunner _railRunner;
  public RailRunner railRunner { get { return _railRunner; } }

  [Header("Misc Vars")]
  [SerializeField] private float _rechargeRate = 10;
  public float rechargeRate { get { return _rechargeRate; } }


  [SerializeField] private ResourceInfo batteryInfo;
  /// <summary>
  /// True when the player's inventory holds at least one unit of batteryInfo.
  /// </summary>
  public bool hasPowerSource { get { return Player.instance.data.inventory.HasResources(batteryInfo, 1); } }

  [SerializeField] private RepairKit _repairKit;
  public RepairKit repairKit { get { return _repairKit; } }

  public int numRepairKits { get { return Player.instance.inventory.GetResourceCount(repairKit.info, false); } }

  private EquippableResourceInfo hotkeyItem { get { return Player.instance.toolbar.selectedEquippableResource; } }

  public void RegisterEquipment(Equipment e)
  {
    if (e != null && e.info != null)
    {
      // Dictionary.Add throws if the same info is registered twice; a null equipment or null info
      // is skipped silently.
      equipmentLookup.Add(e.info, e);
	}
  }

  private void LateUpdate()
  {
    ProcessInput();
  }

  private void ProcessInput()
  {
    // No tool input is handled at all while the builder is in deconstruction mode.
    if (Player.instance.builder.CurrentConstructionMode == PlayerBuilder.ConstructionMode.Deconstruction)
    {
      return;
    }

    // If the item's ProcessSpecialInput returns true, it has taken this frame's input and the
    // press, hold and release calls below are skipped.
    if (hotkeyItem != null && !InputHandler.instance.EraseToggle && !UIManager.instance.anyMenuOpen && hotkeyItem.ProcessSpecialInput())
    {
    }
    else
    {
      // Unlike the check above, anyMenuOpen is not tested for these three callbacks.
      if (hotkeyItem != null && !InputHandler.instance.EraseToggle && InputHandler.instance.UsePressed)
      {
        hotkeyItem.OnPress();
      }

      if (hotkeyItem != null && !InputHandler.instance.EraseToggle && InputHandler.instance.Use)
      {
        hotkeyItem.OnHold();
        // Runs on every frame the use button is held, not once per press.
        PlayerQuestSystem.instance.OnUseTool(hotkeyItem);
      }

      if (hotkeyItem != null && !InputHandler.instance.EraseToggle && InputHandler.instance.UseReleased)
      {
        hotkeyItem.OnRelease();
      }
    }
  }

  public Equipment GetEquipment(ResourceInfo info)
  {
    if (equipmentLookup.ContainsKey(info))
    {
      return equipmentLookup[info];
    }

    return null;
  }

  public T GetEquipment<T>(ResourceInfo info) where T : Equipment
  {
    // Returns null both when the key is missing and when the stored equipment is not a T.
    if (equipmentLookup.ContainsKey(info) && equipmentLookup[info] is T)
    {
      return (T)equipmentLookup[info];
    }

    return null;
  }

  public List<T> GetAllEquipment<T>() where T : Equipment
  {
    List<T> equipmentList = new List<T>();

    // The result follows dictionary enumeration order.
    foreach (Equipment equipment in equipmentLookup.Values)
    {
      if (equipment is T)
      {
        equipmentList.Add(equipment as T);
      }
    }

    return equipmentList;
  }

  public void RefreshInventory()
  {
  }
}
