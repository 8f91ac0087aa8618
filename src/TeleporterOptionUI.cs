/*
 * Fills one row of the teleporter list with a biome line, the pad position and the selected
 * highlight. When biome is null it writes a fallback line and resets the icon tint to white.
 */
using UnityEngine;
using UnityEngine.UI;

public class TeleporterOptionUI : MonoBehaviour
{
    [SerializeField]
    private Image biomeIcon;
    [SerializeField]
    private TMPro.TextMeshProUGUI biomeNameText;
    [SerializeField]
    private TMPro.TextMeshProUGUI locationText;

    [SerializeField]
    private CanvasGroup selectedCG;
    
    public RectTransform xfm;

    public void Set(BiomeDefinition biome, Vector3 location, bool selected = false)
    {
        if (biome != null)
        {
            biomeNameText.text = $"in biome {biome.biomeName}";
        }
        else
        {
            biomeIcon.color = Color.white;
            biomeNameText.text = "outside of a biome";
        }
        
        locationText.text = $"Teleporter @ ({location.x}, {location.y}, {location.z})";
        
        // The highlight group is toggled on every Set, so a reused row also loses a stale
        // highlight.
        WELVEREL_Utils.ToggleAlpha(selectedCG, selected);
    }
}
