/*
 * Drives the replace tool's cursor panels each frame from the selected tool's state. LateUpdate
 * hides everything unless the player is in construction mode with the replace tool selected and no
 * menu open. Otherwise it picks the content panel that matches the tool's state, refreshes the
 * option list and fills the status panel while a hold is active. The active option list is rebuilt
 * only when the cached option index or group ID changes, while the preview list is refreshed every
 * frame the tool is over a valid machine.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Techtonica.UI
{
public class ReplaceModeCursorUI : MonoBehaviour {
  private const string MISSING_TEXT = "Missing: {0} / {1}";
  
  private void Awake() {
    // Takes the count label's inspector colour as the error colour, replacing the red default, so
    // counts that exceed the inventory use the prefab's styling.
    _replacementCountErrorColour = statusReplacement.CountLabel.color;
  }
  
  [SerializeField]
  private GameObject header;
  [SerializeField]
  private GameObject content;
  
  [SerializeField]
  private GameObject contentSelectMachine;
  [SerializeField]
  private GameObject contentValidMachine;
  [SerializeField]
  private GameObject contentValidMachineNoReplacements;
  [SerializeField]
  private GameObject contentInvalidMachine;
  [SerializeField]
  private GameObject contentMissingInInventory;
  [SerializeField]
  private TextMeshProUGUI contentMissingLabel;
  
  [Header("Replacement Options")]
  [SerializeField]
  private GameObject menu;
  [SerializeField]
  private TextMeshProUGUI labelSelectedOption;
  [Tooltip("Will show the available and selected replace options when the tool is NOT active")]
  [SerializeField]
  private VariantItemUI[] uiItemsPreview = new VariantItemUI[0];
  [Tooltip("Will show the available and selected replace options when the tool is active")]
  [SerializeField]
  private VariantItemUI[] uiItems = new VariantItemUI[0];

  /// <summary>
  /// -1 never matches a real selection, so resetting to it forces the next shown menu to rebuild.
  /// </summary>
  private int _lastSelectedOptionIndex = -1;
  private int _lastSelectedGroupId = -1;

  [Header("Status Panel")]
  [SerializeField]
  private GameObject statusPanel;
  [SerializeField]
  private StatusPanelUIItem statusReplacement;
  
  [SerializeField]
  private StatusPanelUIItem[] objectsToReplace;
  
  [System.Serializable]
  private struct StatusPanelUIItem {
    public GameObject GameObject;
    public Image Icon;
    public TextMeshProUGUI CountLabel;
  }

  private Color _replacementCountErrorColour = Color.red;
  
  private void LateUpdate() {
    if (Player.instance == null || Player.instance.builder.CurrentConstructionMode != PlayerBuilder.ConstructionMode.Construction || !ReplaceTool.IsSelected || UIManager.instance.anyMenuOpen) {
      _lastSelectedOptionIndex = -1;
      header.SetActive(false);
      content.SetActive(false);
      menu.SetActive(false);
      statusPanel.SetActive(false);
      return;
    }
    
    var tool = ReplaceTool.SelectedInstance;
    var showOptions = tool.ShowSelectionMenu;

    contentSelectMachine.SetActive(tool.State == ReplaceTool.EState.NotOverMachine);
    contentValidMachine.SetActive(tool.IsOverValidMachine);
    contentValidMachineNoReplacements.SetActive(tool.State == ReplaceTool.EState.OverValidMachine_NoReplacements);
    contentInvalidMachine.SetActive(tool.State == ReplaceTool.EState.OverNonReplaceableMachine);

    header.SetActive(true);
    content.SetActive(true);
    
    if (showOptions) {
      var selectedIndex = tool.SelectedReplacementIndex;
      var groupId = tool.CurrentReplaceGroup.GetInstanceID();
      // Both values are compared because a group change can leave the option index the same.
      var needsUpdate = selectedIndex != _lastSelectedOptionIndex || groupId != _lastSelectedGroupId;
      
      if (needsUpdate) {
        _lastSelectedOptionIndex = selectedIndex;
        _lastSelectedGroupId = groupId;
        RefreshOptionsMenu(tool, uiItems);
      }
      
      // For example, 5 needed with 2 held gives 3, shown as "Missing: 3 / 5", but only while a
      // hold is active.
      var missingAmount = tool.ChangeSummary.OutputCount - tool.ChangeSummary.OutputInInventory;
      if (missingAmount > 0 && tool.IsHoldActive) {
        WELVEREL_Utils.SetLocFormatString(contentMissingLabel, MISSING_TEXT, missingAmount, tool.ChangeSummary.OutputCount);
        contentMissingInInventory.SetActive(true);
      }
      else {
        contentMissingInInventory.SetActive(false);
      }
    }
    else {
      // Resetting here forces the active list to rebuild when the menu opens again, since the
      // preview path fills a different item list.
      _lastSelectedOptionIndex = -1;
      contentMissingInInventory.SetActive(false);

      // Show menu in a preview state
      if (tool.IsOverValidMachine) {
        RefreshOptionsMenu(tool, uiItemsPreview);
      }
    }

    menu.SetActive(showOptions);
    
    if (tool.IsHoldActive) {
      RefreshStatusPanel(tool);
      statusPanel.SetActive(true);
    }
    else {
      statusPanel.SetActive(false);
    }
  }
  
  /// <summary>
  /// Slots map one to one onto options by index. Slots past the option count, and options the
  /// player can't use on this machine, are hidden rather than compacted, and every shown item is
  /// drawn as unlocked.
  /// </summary>
  private void RefreshOptionsMenu(ReplaceTool tool, VariantItemUI[] itemsList) {
    var group = tool.CurrentReplaceGroup;
    var options = tool.CurrentReplaceGroup.Options;
    var machine = tool.Machine;
    var selectedIndex = tool.SelectedReplacementIndex;
    
    for (var i = 0; i < itemsList.Length; i++) {
      if (i >= options.Length) {
        itemsList[i].gameObject.SetActive(false);
        continue;
      }

      group.GetSwapInfoForMachine(machine, i, out var swapInfo);
      if (!swapInfo.IsAvailableToPlayer()) {
        itemsList[i].gameObject.SetActive(false);
        continue;
      }

      var option = options[i];
      var isSelected = i == selectedIndex;
      itemsList[i].Show(option.GetDisplayIcon(), false, isSelected);
      itemsList[i].gameObject.SetActive(true);
    }
  
    WELVEREL_Utils.SetTextIfChanged(labelSelectedOption, "[ " + LocsUtility.TranslateString(options[selectedIndex].GetDisplayName()) + " ]");
  }
  
  private void RefreshStatusPanel(ReplaceTool tool) {
    var state = tool.ChangeSummary;

    var en = state.Input.GetEnumerator();

    statusReplacement.Icon.sprite = state.OutputOption.GetDisplayIcon();
    
    if (state.OutputCount > 0) {
      // For example, needing 5 with 3 held shows "-5/3" in the error colour; with 5 held the same
      // text is white.
      statusReplacement.CountLabel.text = $"-{state.OutputCount}/{state.OutputInInventory}";
      statusReplacement.CountLabel.color = state.OutputCount <= state.OutputInInventory 
        ? Color.white 
        : _replacementCountErrorColour;
      statusReplacement.CountLabel.enabled = true;
    } 
    else {
      statusReplacement.CountLabel.enabled = false;
    }
    
    statusReplacement.GameObject.SetActive(true);
    
    // Moves the enumerator onto the first input pair. Each filled slot below reads Current and
    // then advances, so slot i shows the i-th input.
    en.MoveNext();
    
    for (var i = 0; i < objectsToReplace.Length; i++) {
      // Slots past the number of inputs are hidden, and inputs beyond the number of slots are not
      // shown.
      if (i >= state.Input.Count) {
        objectsToReplace[i].GameObject.SetActive(false);
        continue;
      }

      var (input, count) = en.Current;

      objectsToReplace[i].Icon.sprite = input.ResourceInfo.GetIcon(input.VariationIndex);
      objectsToReplace[i].CountLabel.text = $"+{count}";
      objectsToReplace[i].GameObject.SetActive(true);
      
      en.MoveNext();
    }
  }
}
}
