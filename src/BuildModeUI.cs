/*
 * Each frame after normal updates, shows a background and either a single-placement or a
 * multi-placement hint that match the player's current build mode. Everything is hidden while
 * erasing, when there is no builder info, or when the builder's buildModes value cast to int is 1
 * or less. Outside Construction mode the frame returns early, so the hints keep whatever state the
 * last Construction frame left them in.
 */
using UnityEngine;

public class BuildModeUI : MonoBehaviour
{
    [SerializeField] private CanvasGroup background;
    [SerializeField] private CanvasGroup singlePlaceText;
    [SerializeField] private CanvasGroup multiPlaceText;

    private void Awake()
    {
        HideAll();
    }

    private void LateUpdate()
    {
        if(Player.instance == null) { return; }
        PlayerBuilder builder = Player.instance.builder;

        if(builder.InEraseMode || builder.CurrentBuilderInfo == null || (int)builder.CurrentBuilderInfo.buildModes <= 1)
        {
            this.HideAll();
            return;
        }

        // Returning here without calling HideAll keeps the visibility from the previous frame
        // instead of clearing it.
        if(builder.CurrentConstructionMode != PlayerBuilder.ConstructionMode.Construction)
        {
            return;
        }

        // Hides all three first, so only the elements chosen below are visible this frame.
        this.HideAll();
        // The background shows for any mode other than None, including a mode the switch below
        // does not list.
        WELVEREL_Utils.ToggleAlpha(background, builder.CurrentBuildMode != BuilderInfo.BuildMode.None);

        // A mode that is not listed leaves both texts hidden while the background stays visible.
        switch(builder.CurrentBuildMode)
        {
            case BuilderInfo.BuildMode.Default:
            {
                WELVEREL_Utils.ToggleAlpha(singlePlaceText, true);
                break;
            }
            case BuilderInfo.BuildMode.HorizontalPlane:
            case BuilderInfo.BuildMode.HorizontalLine:
            case BuilderInfo.BuildMode.VerticalPlane:
            case BuilderInfo.BuildMode.VerticalLine:
            case BuilderInfo.BuildMode.DiagonalPlane:
            case BuilderInfo.BuildMode.DiagonalLine:
            case BuilderInfo.BuildMode.HorizontalLineForcedX:
            case BuilderInfo.BuildMode.HorizontalLineForcedZ:
            {
                WELVEREL_Utils.ToggleAlpha(multiPlaceText, true);
                break;
            }
        }
    }

    private void HideAll()
    {
        WELVEREL_Utils.ToggleAlpha(background, false);
        WELVEREL_Utils.ToggleAlpha(singlePlaceText, false);
        WELVEREL_Utils.ToggleAlpha(multiPlaceText, false);
    }
}
