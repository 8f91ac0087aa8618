/*
 * Displays one variant slot through its icon, frame colour, locked overlay, canvas alpha and a
 * selected scale. ShowVariant reads the locked state from the tech tree, while Show takes it from
 * the caller. Show always ends in SetIsSelected, and ShowVariant does so only for unlocked
 * variants. Because SetIsSelected also sets the frame colour, it replaces the locked or unlocked
 * colour chosen before it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Techtonica.UI
{
  public class VariantItemUI : MonoBehaviour
  {
    [Header("Scale")]
    [Tooltip("Scale of this game object when it's not selected")]
    [SerializeField]
    private Vector3 m_scaleWhenUnselected = new Vector3(0.9f, 0.9f, 0.9f);
    [Tooltip("Scale of this game object when it is selected")]
    [SerializeField]
    private Vector3 m_scaleWhenSelected = Vector3.one;

    [Tooltip("Main canvas group - will get its alpha set according to whether the variant is locked or not")]
    [SerializeField]
    private CanvasGroup m_canvasGroup;
    [Tooltip("Will get its sprite set to the variant's icon")]
    [SerializeField]
    private Image m_icon;
    [Tooltip("Will get activated when this variant is selected")]
    [SerializeField]
    private GameObject[] m_showWhenSelected;

    [Header("Frame")]
    [Tooltip("Will get its colour set depending on if it's locked/unlocked/selected")]
    [SerializeField]
    private Image m_frame;
    [Tooltip("Frame colour when the variant is locked - not available to the player")]
    [SerializeField]
    private Color m_frameColourLocked = Color.grey;
    [Tooltip("Frame colour when the variant is unlocked by not selected - default colour")]
    [SerializeField]
    private Color m_frameColourUnlocked = Color.white;
    [Tooltip("Frame colour when the variant is selected by the player")]
    [SerializeField]
    private Color m_frameColourSelected = Color.green;

    [Header("Locked Indication")]
    [Tooltip("Game object to show when the variant is locked (not avaiable to the player)")]
    [SerializeField]
    private GameObject m_showWhenLocked;
    [Tooltip("Alpha of the variant's main Canvas Group when it's locked")]
    [SerializeField]
    [Range(0f, 1f)]
    private float m_lockedAlpha = 0.75f;

    // Assigned by VariantsUI which owns this object
    public int VariantIndex { get; private set; }
    
    public void ShowVariant(BuilderInfo builderInfo, int variantIndex) {
      // The ref local reads the variant entry in place, and variantIndex must lie inside
      // variationData.
      ref var variantInfo = ref builderInfo.variationData[variantIndex];
      var isLocked = !TechTreeState.instance.IsVariantAvailable(builderInfo, variantIndex);

      VariantIndex = variantIndex;

      m_icon.sprite = variantInfo.icon;
      
      m_frame.color = isLocked ? m_frameColourLocked : m_frameColourUnlocked;
      m_canvasGroup.alpha = isLocked ? m_lockedAlpha : 1.0f;
      m_showWhenLocked.SetActive(isLocked);

      // Locked slots keep the locked frame colour and skip SetIsSelected, so their scale and
      // selected markers stay as they were.
      if (!isLocked) {
        SetIsSelected(false);
      }
    }

    public void Show(Sprite icon, bool isLocked, bool isSelected)
    {
      m_icon.sprite = icon;
      m_frame.color = isLocked ? m_frameColourLocked : m_frameColourUnlocked;
      m_canvasGroup.alpha = isLocked ? m_lockedAlpha : 1.0f;
      m_showWhenLocked.SetActive(isLocked);
      
      // This runs after the locked colour is set, so a locked slot ends up with the unlocked or
      // selected frame colour.
      SetIsSelected(isSelected);
    }

    /// <summary>
    /// Selected slots get the selected colour, m_scaleWhenSelected and their markers shown, while
    /// unselected ones revert to the unlocked colour and the smaller scale. m_showWhenSelected may
    /// be null.
    /// </summary>
    public void SetIsSelected(bool isSelected) {
      m_frame.color = isSelected ? m_frameColourSelected : m_frameColourUnlocked;
      transform.localScale = isSelected ? m_scaleWhenSelected : m_scaleWhenUnselected;
      
      if (m_showWhenSelected != null) {
        foreach (var go in m_showWhenSelected) {
          go.SetActive(isSelected);
        }
      }
    }
  }
}
