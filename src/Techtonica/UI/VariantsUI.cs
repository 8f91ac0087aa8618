/*
 * Pops up a strip of variant slots for the current procedural builder and hides it after an idle
 * time or when a menu opens. ShowVariants fills the slots, steps the builder's variant once and
 * highlights the builder's current index. LateUpdate then turns scroll, swap and hotbar input into
 * steps and re-highlights whenever the builder's index moves. Awake registers with UIManager and
 * starts inactive, so LateUpdate runs only after ShowVariants activates the object.
 */
using UnityEngine;
using TMPro;

namespace Techtonica.UI
{
  public class VariantsUI : MonoBehaviour
  {
    [Tooltip("Will be updated with the current selected variant's name")]
    [SerializeField]
    private TextMeshProUGUI m_selectedVariantName;
    [Tooltip("Will show the number of scanned variants, or will be hidden if no locked variants exist")]
    [SerializeField]
    private TextMeshProUGUI m_lockedCountLabel;

    [Tooltip("Will get populated with the current object's variants")]
    [SerializeField]
    private VariantItemUI[] m_items;
    [Tooltip("How long after no input has been detected by the player should we auto-hide the variants UI")]
    [SerializeField]
    private float m_timeToAutoHide = 1.5f;

    private int m_selectedVariantIndex = -1;
    private int m_frameShown;
    private ProceduralBuilder m_proceduralBuilder;
    private float m_lastInteractionTime;

    public bool IsVisible { get; private set; }

    public void ShowVariants(ProceduralBuilder builder)
    {
      m_proceduralBuilder = builder;
      
      var variationsCount = builder.curBuilderInfo.numVariations;
      var lockedCount = 0;

      for (var i = 0; i < m_items.Length; i++) {
        // Only show items for the variants that exist
        var i_isValid = builder.curBuilderInfo.IsVariantAvailable(i);
        if (i_isValid) {
          m_items[i].ShowVariant(builder.curBuilderInfo, i);
          if (!TechTreeState.instance.IsVariantAvailable(builder.curBuilderInfo, i)) {
            lockedCount++;
          }
        }
        m_items[i].gameObject.SetActive(i_isValid);
      }

      // For example, 4 variations with 1 locked shows "3/4 Scanned", and with none locked the
      // label is hidden. Only variants within the slot count are checked for locks.
      if (lockedCount > 0) {
        WELVEREL_Utils.SetLocFormatString(m_lockedCountLabel, "{0}/{1} Scanned", variationsCount - lockedCount, variationsCount);
        m_lockedCountLabel.enabled = true;
      }
      else {
        m_lockedCountLabel.enabled = false;
      }
      
      // ChangeVariant also stamps the interaction time that the idle timer reads.
      ChangeVariant(1);
      ShowSelectedVariantIndex(builder.currentVariationIndex);
      
      // Storing the frame lets LateUpdate ignore input read in the same frame the strip appeared,
      // so that input doesn't step the variant again.
      m_frameShown = Time.frameCount;
      m_lastInteractionTime = Time.time;
      IsVisible = true;
      gameObject.SetActive(true);
    }

    public void Hide() {
      if (!IsVisible) return;
      IsVisible = false;
      m_proceduralBuilder = null;
      m_selectedVariantIndex = -1;
      gameObject.SetActive(false);
    }

    private void Awake() {
      UIManager.instance.variantsUI = this;
      gameObject.SetActive(false);
    }

    private void LateUpdate() {
      if (!IsVisible) return;
      
      // Idle time counts from the last ChangeVariant or ShowVariants call, for example 1.5 s after
      // the last scroll.
      if ((Time.time - m_lastInteractionTime) >= m_timeToAutoHide) {
        Hide();
        return;
      }

      if (UIManager.instance.anyMenuOpen) {
        Hide();
        return;
      }
      
      if (Time.frameCount != m_frameShown) {
        // The inputs add up, so opposite presses in one frame cancel; scroll forward plus swap
        // gives 0 and nothing changes.
        var direction = 0;
        
        direction += InputHandler.instance.SwapVariation ? 1 : 0;
        direction += InputHandler.instance.MouseScrollForward ? -1 : 0;
        direction += InputHandler.instance.MouseScrollBackwards ? 1 : 0;
        direction += InputHandler.instance.CycleHotbarRightPressed ? 1 : 0;
        direction += InputHandler.instance.CycleHotbarLeftPressed ? -1 : 0;

        if (direction != 0) {
          ChangeVariant(direction);
        }
      }

      // Re-highlights on any change of the builder's index, whatever made it.
      if (m_selectedVariantIndex != m_proceduralBuilder.currentVariationIndex) {
        ShowSelectedVariantIndex(m_proceduralBuilder.currentVariationIndex);
      }
    }

    private void ChangeVariant(int direction) {
      m_lastInteractionTime = Time.time;
      m_proceduralBuilder.ChangeVariant(direction);
    }

    private void ShowSelectedVariantIndex(int newVariantIndex) {
      var variationsCount = m_proceduralBuilder.curBuilderInfo.numVariations;

      ref var variantData = ref m_proceduralBuilder.curBuilderInfo.variationData[newVariantIndex];
      m_selectedVariantIndex = newVariantIndex;
      
      WELVEREL_Utils.SetLocFormatString(m_selectedVariantName, variantData.name);
      
      // Loops to numVariations, limited to the number of slots in m_items.
      for (var i = 0; i < Mathf.Min(variationsCount, m_items.Length); i++) {
        m_items[i].SetIsSelected(i == m_selectedVariantIndex);
      }
    }
  }
}
