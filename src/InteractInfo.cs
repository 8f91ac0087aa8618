/*
 * Payload naming an interactable by registry ID and the player who triggered it. Interact looks
 * the entry up and runs InteractByType, returning false for missing, destroyed or non-interactable
 * entries.
 */
using Mirror;
using NaughtyAttributes;
using System;

[Serializable]
public class InteractInfo : NetworkActionInfo
{
    public string interactableID;
    public string instigatingPlayerNetworkID;

    public override void ProcessOnClient()
    {
        var success = Interact(out Interaction interact, instigatingPlayerNetworkID);
    }

    public bool Interact(out Interaction interact, string instigatingPlayer)
    {
        interact = null;

        if (!Interaction.registry.ContainsKey(interactableID))
        {
            return false;
        }

        interact = Interaction.registry[interactableID];

        // A destroyed Unity object compares equal to null, so entries whose object has been
        // removed are rejected here.
        if (interact == null || interact.gameObject == null || !interact.interactable)
        {
            return false;
        }

        interact.InteractByType(instigatingPlayer);

        return true;
    }

    public override string ToString()
    {
        return base.ToString() + "InteractInfo: tick: " + tick + ", interactableID: " + interactableID;
    }
}
