/*
 * Defines the message records the system log shows. Each has a type and an ID, and SystemLogUI
 * treats two messages with the same pair as one card, merging the later one in through Update. The
 * base class carries plain text with ID -1, while subclasses key by warning kind, resource or
 * databank entry. The collection and databank messages rebuild their text in ToString from live
 * game data, taking inline colours from the log's per-type settings.
 */
using UnityEngine;

public class SystemMessageInfo
{
    public virtual MessageType type 
    {
        get { return MessageType.System; }
    }

    public virtual int ID
    {
        // Every plain message shares ID -1, so a new plain message that arrives while one is shown
        // replaces that card's text instead of adding a card.
        get { return -1; }
    }

    public string message = "Default System Message";
    /// <summary>
    /// Set when a card is shown and reset by Update. SystemLogUI times each card's fade and removal
    /// from this value.
    /// </summary>
    public float timeLastChanged;
    public string senderDisplayName;

    public SystemMessageInfo()
    {
    }

    public SystemMessageInfo(string message)
    {
        this.message = message;
    }

    public override string ToString()
    {
        return message;
    }

    public virtual void Update(SystemMessageInfo other)
    {
        message = other.message;
        timeLastChanged = Time.time;
    }

    public enum MessageType
    {
        System = 0,
        Quest = 1,
        Warning = 2,
        Collection = 3,
        Scanned = 4,
        Tutorial = 5,
        TechActivated = 6,
        Databank = 7,
        ResourceAvailable = 8,
        FrequencyDiscovered = 9
    }

    protected string GetTextHighlightColor()
    {
        // Looks up the colours set for this message's type in the live system log; without an
        // entry, the fixed fallback string below is returned. UIManager.instance.systemLog must
        // already be registered.
        if (UIManager.instance.systemLog.uiSettingsLookup.TryGetValue(type, out var messageCardUISettings))
        {
            return WELVEREL_Utils.GetHexColor(messageCardUISettings.textHighlightColor);
        }

        return "#F7FF1C";//highlight color
    }

    protected string GetTextUrgentColor()
    {
        if (UIManager.instance.systemLog.uiSettingsLookup.TryGetValue(type, out var messageCardUISettings))
        {
            return WELVEREL_Utils.GetHexColor(messageCardUISettings.textUrgentColor);
        }

        return "#FF0000";//urgent color
    }
}

public class CollectionSystemMessage : SystemMessageInfo
{
    public ResourceInfo resource;
    public int quantity;
    public int addedThisFrame;

    public override MessageType type
    {
        get { return MessageType.Collection; }
    }

    public override int ID
    {
        // One card per resource, so repeated pickups of the same resource merge into a single
        // line.
        get { return resource.uniqueId; }
    }

    public CollectionSystemMessage(ResourceInfo info, int quantity, int addedThisFrame)
    {
        resource = info;
        this.quantity = quantity;
        this.addedThisFrame = addedThisFrame;
    }

    public override string ToString()
    {
        // The text is rebuilt on each call, so the count shown is the inventory total when the
        // card is refreshed. On a network client, addedThisFrame is added on top of that inventory
        // count.
        var count = Player.instance.inventory.GetResourceCount(resource.uniqueId, useRemappedInfo: false);
        if (NetworkConnector.IsClient)
            count += addedThisFrame;

        string format = "+{0} <color={1}>[{2}]</color> {3} ({4})";
        // Format arguments, in order: quantity picked up, highlight colour, translated resource
        // name, inline sprite markup, then the total count.
        message = string.Format(LocsUtility.TranslateString(format), quantity, GetTextHighlightColor(), LocsUtility.TranslateString(resource.displayName), WELVEREL_Utils.Inline(resource.sprite), count);
        return base.ToString();
    }

    /// <summary>
    /// The cast holds only when other is a CollectionSystemMessage, and SystemLogUI merges only
    /// messages whose type matches. The text is not copied because ToString regenerates it.
    /// </summary>
    public override void Update(SystemMessageInfo other)
    {
        var otherCollection = (CollectionSystemMessage)other;
        this.quantity = otherCollection.quantity;
        this.addedThisFrame = otherCollection.addedThisFrame;
        this.timeLastChanged = Time.time;
    }

}

public class WarningSystemMessage : SystemMessageInfo
{
    public enum WarningType
    {
        InventoryFull = 0,
        StrongerToolRequired = 1,
        ProtectedArea = 2,
        NeedScanner = 3,
        SafeSprintEnabled = 4,
        SafeSprintDisabled = 5,
        HubAdjacent = 6
    }

    public WarningType warningType;

    public override MessageType type
    {
        get { return MessageType.Warning; }
    }

    public override int ID
    {
        // Keyed by warning kind, so a repeated warning refreshes its card rather than stacking a
        // new one.
        get { return (int)warningType; }
    }

    public WarningSystemMessage(WarningType warning)
    {
        warningType = warning;

        switch (warning)
        {
            // A warning kind with no case keeps the base class's default message.
            default:
                break;
            case WarningType.InventoryFull:
                message = LocsUtility.TranslateString("Inventory Full!");
                break;
            case WarningType.StrongerToolRequired:
                message = LocsUtility.TranslateString("Stronger Tool Required");
                break;
            case WarningType.ProtectedArea:
                message = LocsUtility.TranslateString("Protected Area");
                break;
            case WarningType.NeedScanner:
                message = LocsUtility.TranslateString("Need Scanner");
                break;
            case WarningType.SafeSprintEnabled:
                message = LocsUtility.TranslateString("Protected area detected. SafeSprint initiated.");
                break;
            case WarningType.SafeSprintDisabled:
                message = LocsUtility.TranslateString("SafeSprint disabled.");
                break;
            case WarningType.HubAdjacent:
                message = LocsUtility.TranslateString("Invalid Placement: Hub Adjacent");
                break;
        }
    }
}

public class DatabankEntrySystemMessage : SystemMessageInfo
{
    public DatabankEntryData entry;

    public override MessageType type
    {
        get { return MessageType.Databank; }
    }

    public override int ID
    {
        // One card per databank entry. The title is translated from the entry's knowledge panel
        // hash each time the text is built.
        get { return entry.uniqueId; }
    }

    public DatabankEntrySystemMessage(DatabankEntryData entry)
    {
        this.entry = entry;
    }

    public override string ToString()
    {
        string messageFormat = "New Databank entry added: <color={0}>{1}</color>";
        message = string.Format(LocsUtility.TranslateString(messageFormat), GetTextHighlightColor(), LocsUtility.TranslateStringFromHash(entry.knowledgePanel.titleHash));
        return base.ToString();
    }
}
