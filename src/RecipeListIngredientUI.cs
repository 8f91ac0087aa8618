/*
 * Draws one ingredient row of a recipe list: an icon, the translated name, and a check or cross
 * mark tinted by whether the player has enough. Set handles normal recipes with counts, while
 * SetForThresher shows only the name with both marks hidden. In either method, a null ResourceInfo
 * clears the row.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class RecipeListIngredientUI : MonoBehaviour
{
	[SerializeField]
	private Color defaultColor;
	[SerializeField]
	private Color recursiveColor;
	[SerializeField]
	private Color notEnoughColor;

	[Space(10)]
	[SerializeField]
	private TextMeshProUGUI text;
	[SerializeField]
	private Image icon;

	[Space(10)]
	[SerializeField]
	private Image checkmark;
	[SerializeField]
	private Image xmark;

	public void SetForThresher(ResourceInfo info)
	{
		WELVEREL_Utils.ToggleActive(checkmark.gameObject, false);
		WELVEREL_Utils.ToggleActive(xmark.gameObject, false);
		
		if (info != null)
		{
			icon.sprite = info.sprite;
			
			// The colour is only assigned when it differs from the current one.
			if (text.color != defaultColor)
			{
				text.color = defaultColor;
			}

			text.SetTextIfChanged(LocsUtility.TranslateString(info.displayName));
		}
		else
		{
			icon.sprite = null;
			
			text.SetTextIfChanged("");
		}
	}

	public void Set(ResourceInfo info, int numHas, int numNeeds, bool needsRecursion)
	{
		if (info != null)
		{
			icon.sprite = info.sprite;
			
			// There are three states. Enough with no recursion gives the default colour, a check
			// and text such as 3 x name. Enough but needing recursion gives the recursive colour
			// and a check. Too few, whatever needsRecursion is, gives the not-enough colour, a
			// cross and text such as 1/3 x name.
			if (numHas >= numNeeds && !needsRecursion)
			{
				if (text.color != defaultColor)
				{
					text.color = defaultColor;
				}
				WELVEREL_Utils.SetLocFormatString(text, "{0} x {1}", numNeeds, LocsUtility.TranslateString(info.displayName));
				checkmark.gameObject.SetActive(true);
				checkmark.color = defaultColor;
				xmark.gameObject.SetActive(false);
			}
			else if (numHas >= numNeeds && needsRecursion)
			{
				if (text.color != recursiveColor)
				{
					text.color = recursiveColor;
				}
				WELVEREL_Utils.SetLocFormatString(text, "{0} x {1}", numNeeds, LocsUtility.TranslateString(info.displayName));
				checkmark.gameObject.SetActive(true);
				checkmark.color = recursiveColor;
				xmark.gameObject.SetActive(false);
			}
			else
			{
				if (text.color != notEnoughColor)
				{
					text.color = notEnoughColor;
				}
				WELVEREL_Utils.SetLocFormatString(text, "{0}/{1} x {2}", numHas, numNeeds, LocsUtility.TranslateString(info.displayName));
				checkmark.gameObject.SetActive(false);
				xmark.gameObject.SetActive(true);
				xmark.color = notEnoughColor;
			}
		}
		else
		{
			// A null ResourceInfo clears the icon and text and hides both marks.
			icon.sprite = null;
			text.text = "";
			checkmark.gameObject.SetActive(false);
			xmark.gameObject.SetActive(false);
		}
	}
}
