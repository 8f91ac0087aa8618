/*
 * Switches a production terminal panel between undiscovered and discovered views by fading two
 * canvas groups; the core slots are held here but are not filled by Set.
 */
using System.Collections.Generic;
using UnityEngine;
using static WELVEREL_Utils;

public class ProductionTerminalInspectorItem : InspectorItem
{
    [SerializeField] private Vector2 _inspectorSize = new Vector2(250f, 40f);
    public override Vector2 inspectorSize
    {
        get { return _inspectorSize; }
    }
    [SerializeField]
    private CanvasGroup undiscoveredGroup = default;
    [SerializeField]
    private CanvasGroup discoveredGroup = default;
    [SerializeField]
    private CoreNeedCard[] coreSlots = default;

    public int numSlots { get { return coreSlots.Length; } }

    public void Set(bool discovered, List<ProductionTerminalDefinition.CoreRewardData> rewards = null)
    {
        // The undiscovered view appears only when the terminal is undiscovered and a reward list
        // was passed; the list's contents are never read, only its being non-null.
        Utils.ToggleAlpha(undiscoveredGroup, !discovered && rewards != null);
        Utils.ToggleAlpha(discoveredGroup, discovered);
    }
}
