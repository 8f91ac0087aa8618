/*
 * Holds the controller definitions and the index of the one that button prompts currently use. It
 * finds the Rewired binding for an action, turns it into a glyph, and caches the glyph by action,
 * axis range, controller index and map category. UpdateCurrentController chooses between the
 * keyboard and Xbox indices from the force flags and the active device. It changes
 * FlowManager.useController only in permitted screen states, and raises ActiveControllerChanged
 * when that flag flips. Cached glyphs, including null ones, persist until ClearCache is called.
 */
using Rewired;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "ControlDefines", menuName = "Defines/Control Defines", order = 2)]
public class ControlDefines : ScriptableObject
{
    /// <summary>
    /// Indexed by currentController and by the index constants below.
    /// </summary>
    public ControllerDefine[] controllerDefines;

    [Header("Debug")]
    [Tooltip("Change this to make all button prompts show the appropriate buttons for the selected controller.")]
    public int currentController;

    /// <summary>
    /// Indices into controllerDefines.
    /// </summary>
    public const int KEYBOARD_INDEX = 0;
    public const int XBOX_INDEX = 3;
    public const int PS5_INDEX = 5;

    /// <summary>
    /// Returns the first binding of the action found in an enabled map of the given controller
    /// type, in GetAllMaps order; a mapCategory of -1 matches maps of any category.
    /// </summary>
    public Rewired.ActionElementMap GetActionElementMap(ControllerType controllerType, int actionId, AxisRange axisRange, int mapCategory = -1)
    {
        // Returns null while InputHandler has no input player yet.
        if (InputHandler.instance.input == null)
            return null;

        InputAction action = ReInput.mapping.GetAction(actionId);
        if (action == null)
        {
            Debug.LogError($"Couldn't initialize action# {actionId} for {controllerType}");
            return null;
        }

        List<ControllerMap> maps = new List<ControllerMap>();
        InputHandler.instance.input.controllers.maps.GetAllMaps(maps);
        for (int x = 0, y = maps.Count; x < y; x++)
        {
            ControllerMap map = maps[x];

            if (map.enabled && map.controllerType == controllerType && (map.categoryId == mapCategory || mapCategory == -1))
            {
                ActionElementMap aem = map.GetFirstElementMapWithAction(action.id);
                if (aem != null)
                {
                    return aem;
                }
            }
        }

        return null;
    }

    #region SpriteCaching

    /// <summary>
    /// Nested levels: action id, then axis range, then controller index, then map category. A null
    /// glyph is stored as well, so a failed lookup is not retried until ClearCache.
    /// </summary>
    readonly Dictionary<int, Dictionary<int, Dictionary<int, Dictionary<int, GlyphInfo>>>> _cachedInfo = new Dictionary<int, Dictionary<int, Dictionary<int, Dictionary<int, GlyphInfo>>>>();

    public GlyphInfo GetGlyphForCurrentController(int rewiredAction, AxisRange axisRange, int mapCategory = -1)
    {
        // Missing levels are created on demand, so after the first call for a key the lookup only
        // walks the dictionaries.
        if (!_cachedInfo.TryGetValue(rewiredAction, out var byAxisRange))
        {
            byAxisRange = new Dictionary<int, Dictionary<int, Dictionary<int, GlyphInfo>>>();
            _cachedInfo[rewiredAction] = byAxisRange;
        }

        if (!byAxisRange.TryGetValue((int)axisRange, out var byController))
        {
            byController = new Dictionary<int, Dictionary<int, GlyphInfo>>();
            byAxisRange[(int)axisRange] = byController;
        }

        if (!byController.TryGetValue(currentController, out var byMapCategory))
        {
            byMapCategory = new Dictionary<int, GlyphInfo>();
            byController[currentController] = byMapCategory;
        }

        if (!byMapCategory.TryGetValue(mapCategory, out var info))
        {
            ControllerDefine controllerDefine = controllerDefines[currentController];
            ActionElementMap actionElementMap = GetActionElementMap(controllerDefine.controllerType, rewiredAction, axisRange, mapCategory);

            // When the current controller type has no binding, the companion define's type is
            // tried instead, and the glyph then comes from the companion's atlas.
            if (actionElementMap == null && controllerDefine.companionDefine != null)
            {
                actionElementMap = GetActionElementMap(controllerDefine.companionDefine.controllerType, rewiredAction, axisRange, mapCategory);
                info = controllerDefine.companionDefine.GetGlyphForAction(actionElementMap);
            }
            else
            {
                info = controllerDefine.GetGlyphForAction(actionElementMap);
            }

            byMapCategory[mapCategory] = info;
        }

        return info;
    }

    public GlyphInfo GetGlyphForCurrentController(string rewiredAction)
    {
        InputAction inputAction = ReInput.mapping.GetAction(rewiredAction);
        // Looks the action up by name and always asks for the positive axis range in any map
        // category.
        return GetGlyphForCurrentController(inputAction.id, AxisRange.Positive);
    }
    #endregion SpriteCaching

    public void Init()
    {
        UpdateCurrentController();
    }
    public void UpdateCurrentController()
    {
        InputHandler input = InputHandler.instance;
        FlowManager flowManager = FlowManager.instance;

        // forceController is checked first, so it wins when both force flags are set.
        if (input.forceController)
        {
            var changed = !flowManager.useController;
            currentController = XBOX_INDEX;
            flowManager.useController = true;

            if (changed)
                input.ActiveControllerChanged?.Invoke();

            return;
        }

        if (input.forceMKB)
        {
            var changed = flowManager.useController;
            currentController = KEYBOARD_INDEX;
            flowManager.useController = false;

            if (changed)
                input.ActiveControllerChanged?.Invoke();

            return;
        }

        // Starts from the current flag; with no active controller the method returns with this
        // choice and raises no event.
        currentController = flowManager.useController ? XBOX_INDEX : KEYBOARD_INDEX;
        Controller controller = input.activeController;

        if (controller == null)
        {
            return;
        }

        var isMouseKeyboard = controller.type == ControllerType.Keyboard || controller.type == ControllerType.Mouse;
        if (isMouseKeyboard && input.forceController || !isMouseKeyboard && input.forceMKB)
            return;

        bool changedState = false;
        // The active device disagrees with the flag (e.g. keyboard input while useController is
        // true). The flag may switch only on the main menu, or when no menu or the pause menu is
        // open, and never during a transition.
        if (isMouseKeyboard == flowManager.useController)
        {
            // The menu flags are read only when UIManager.instance
            // is not null.
            if (flowManager.currentScreen == FlowManager.ScreenType.MainMenu || UIManager.instance != null && (!UIManager.instance.anyMenuOpen || UIManager.instance.pauseMenuOpen))
                if (!FlowManager.isTransitioning)
                {
                    flowManager.useController = !isMouseKeyboard;
                    changedState = true;
                }
        }

        // Recomputed after a possible switch; if the switch was blocked while the flag is true,
        // the Xbox index is kept even for keyboard input.
        if (isMouseKeyboard && !flowManager.useController)
        {
            currentController = KEYBOARD_INDEX;
        }
        else if (flowManager.useController)
        {
            currentController = XBOX_INDEX;
        }

        // Raised after currentController is updated, so listeners read the new index.
        if (changedState)
            input.ActiveControllerChanged?.Invoke();
    }

    public void ClearCache()
    {
        // Empties every nested dictionary and then the root, so the next glyph request rebuilds
        // from the current bindings and controller.
        foreach (KeyValuePair<int, Dictionary<int, Dictionary<int, Dictionary<int, GlyphInfo>>>> byAxisRange in _cachedInfo)
        {
            foreach (KeyValuePair<int, Dictionary<int, Dictionary<int, GlyphInfo>>> byController in byAxisRange.Value)
            {
                foreach (KeyValuePair<int, Dictionary<int, GlyphInfo>> byMapCategory in byController.Value)
                {
                    byMapCategory.Value.Clear();
                }
                byController.Value.Clear();
            }

            byAxisRange.Value.Clear();
        }

        _cachedInfo.Clear();
    }
}
