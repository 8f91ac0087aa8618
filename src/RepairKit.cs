using UnityEngine;
using Mirror;

public class RepairKit : Equipment
{
    [SerializeField] private ParticleSystem healVFXPrefab;
    public string customName = "Repair Kit";
    [SerializeField] private float range = 5;

    protected override void OnUpdate() { }

    public void OnSwing()
    { }

    /// <summary>
    /// Repairs the damaged machine the camera aims at within range: sends the repair (which takes one kit) and shows
    /// the heal effect there; nothing happens for no hit, a farther one, or a machine that is not damaged.
    /// </summary>
    public void OnUse()
    {
        var hit = Player.instance.fpcontroller.camHit;
        if (!Player.instance.fpcontroller.hasCamHit || hit.distance > range)
            return;
        GenericMachineInstanceRef machine = hit.collider.gameObject.FindMachineRef();
        if (!machine.IsValid() || !machine.IsDamaged)
            return;
        NetworkMessageRelay.instance.SendNetworkAction(new RepairAction { info = new RepairInfo { machineID = machine.instanceId } });
        Instantiate(healVFXPrefab, hit.point, Quaternion.identity).Play();
    }

    /// <summary>
    /// Removes one kit, and once none are left it calls info.OnUnequip.
    /// </summary>
    public void ConsumeOne()
    {
        var currentCount = Player.instance.inventory.GetResourceCount(info);
        var newCount = currentCount - 1;
        // Logs an error and does nothing when no kits are held.
        if (newCount < 0)
        {
            Debug.LogErrorFormat("Trying to use {0} repair kits, but are missing {0}", 1, Mathf.Abs(newCount));
            return;
        }
        Player.instance.inventory.TryRemoveResources(info, 1);

        if (newCount == 0)
        {
            info.OnUnequip();
        }
    }
}
