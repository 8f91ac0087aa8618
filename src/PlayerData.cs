/*
 * Exposes a player's serialized inventory through a read-only property.
 */
using UnityEngine;

public class PlayerData : MonoBehaviour {
    [SerializeField] private PlayerInventory _inventory;

    public PlayerInventory inventory {
        get => _inventory;
    }
}
