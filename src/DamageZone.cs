using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof(Collider))]
public class DamageZone : MonoBehaviour
{
    public int damageAmount = 1;
    public bool stopCamera = false;

    /// <summary>
    /// Reset runs when the component is added in the editor. A kinematic trigger detects overlaps
    /// without being pushed.
    /// </summary>
    private void Reset()
    {
        GetComponent<Rigidbody>().isKinematic = true;
        GetComponent<Collider>().isTrigger = true;
    }

    /// <summary>
    /// Runs every physics step while overlapping, so damageAmount is dealt per step, not per
    /// second.
    /// </summary>
    void OnTriggerStay(Collider other)
    {
        // Only the collider's own GameObject is searched.
        var damageable = other.GetComponent<Damageable>();

        if (damageable == null)
            return;

        Damageable.DamageMessage damageMessage = new Damageable.DamageMessage();
        damageMessage.amount = damageAmount;
        damageMessage.damager = this;
        damageMessage.direction = Vector3.up;
        damageMessage.stopCamera = stopCamera;

        damageable.ApplyDamage(damageMessage);
    }
}
