/*
 * Fills the tech tree sidebar with an icon, a title and up to one ingredient row per serialized
 * slot. Set for a schematic decides what to show. For thresher recipes it swaps roles: the icon is
 * the first ingredient, and the rows list the outputs, copied into two reusable 32-slot buffers.
 * Other recipes pass their ingredient arrays straight through. Set for an upgrade shows only the
 * icon and title. Both overloads end in ShowIngredients, which fills the first count rows and
 * hides the rest.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Sidebar info for the tech tree will show relevant images and text related to the
///   unlock in question.
/// </summary>
public class UnlockSidebarInfo : MonoBehaviour
{
    [Tooltip("Will show the Sprite of the unlocked resource or upgrade")]
    [SerializeField]
    private Image unlockUpgradeImage;
    [Tooltip("Will show the Display Name of the unlocked resource or upgrade")]
    [SerializeField]
    private TextMeshProUGUI unlockUpgradeTitle;

    [Tooltip("if displaying an Upgrade, these will show the building requirements")]
    [SerializeField]
    private UnlockIngredient[] ingredients;

    /// <summary>
    /// Reused between calls; entries beyond the current count may be stale but are never read.
    /// </summary>
    private ResourceInfo[] _thresherIngredientTypes = new ResourceInfo[32];
    private int[] _thresherIngredientQuantities = new int[32];

    [Serializable]
    private struct UnlockIngredient
    {
        public GameObject Container;
        public Image Icon;
        public TextMeshProUGUI Name;
        public TextMeshProUGUI Count;
    }

    public void Set(SchematicsRecipeData schematicsRecipeData) {
        var resourceInfo = schematicsRecipeData.outputTypes[0];
        ResourceInfo[] ingredientTypes;
        int[] ingredientQuantities;
        int ingredientCount;

        if (schematicsRecipeData.craftingMethod == CraftingMethod.Thresher) {
            // thresher uses the ingredient as its display, and sets the requirements based on its results
            resourceInfo = schematicsRecipeData.ingTypes[0];
            // Capped at the buffer size, so a recipe with 40 outputs shows at most 32, and fewer
            // if there are fewer rows.
            ingredientCount = Mathf.Min(schematicsRecipeData.outputTypes.Length, _thresherIngredientTypes.Length);
            for (int i = 0; i < ingredientCount; ++i) {
                _thresherIngredientTypes[i] = schematicsRecipeData.outputTypes[i];
                _thresherIngredientQuantities[i] = schematicsRecipeData.outputQuantities[i];
            }
            ingredientTypes = _thresherIngredientTypes;
            ingredientQuantities = _thresherIngredientQuantities;
        } else {
            ingredientTypes = schematicsRecipeData.ingTypes;
            // Quantities are paired with ingTypes by index, and the count comes from ingTypes
            // alone.
            ingredientQuantities = schematicsRecipeData.runtimeIngQuantities;
            ingredientCount = ingredientTypes.Length;
        }

        unlockUpgradeImage.sprite = resourceInfo.sprite;
        unlockUpgradeTitle.SetLocFormatString(resourceInfo.displayName);

        ShowIngredients(ingredientCount, ingredientTypes, ingredientQuantities);
    }

    public void Set(UpgradeInfo upgradeInfo) {
        unlockUpgradeImage.sprite = upgradeInfo.sprite;
        unlockUpgradeTitle.SetLocFormatString(upgradeInfo.displayName);

        // A count of 0 hides every row, and the null arrays are never indexed.
        ShowIngredients(0, null, null);
    }

    private void ShowIngredients(int count, ResourceInfo[] ingredientTypes, int[] ingredientQuantities) {
        // Loops over row slots, not over count; with 5 ingredients and 4 rows, only the first 4
        // appear.
        for (int i = 0, ingredientCount = ingredients.Length; i < ingredientCount; ++i) {
            var hasIngredient = i < count;
            if (hasIngredient) {
                var ingredientType = ingredientTypes[i];
                var cost = ingredientQuantities[i];
                ingredients[i].Name.SetLocFormatString(ingredientType.displayName);
                ingredients[i].Icon.sprite = ingredientType.sprite;
                // N0 adds group separators and no decimals, so 1500 becomes "x1,500" in cultures
                // that use a comma.
                ingredients[i].Count.text = $"x{cost:N0}";
            }
            WELVEREL_Utils.ToggleActive(ingredients[i].Container, hasIngredient);
        }
    }
}
