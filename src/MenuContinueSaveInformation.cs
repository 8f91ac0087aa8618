/*
 * Fills in the continue-game panel from save metadata: file name, game mode preset, and date and
 * time on two lines. The colours of the listed graphics are switched between a custom-game colour
 * and the colour each graphic had when Awake ran.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MenuContinueSaveInformation : MonoBehaviour
{
    [HeaderAttribute("Custom Mode")]
    [SerializeField] private CustomModeColorSetup[] customModeSetup = new CustomModeColorSetup[0];

    [SerializeField] private TextMeshProUGUI saveFileNameLabel;
    [SerializeField] private TextMeshProUGUI gameModeLabel;
    [SerializeField] private TextMeshProUGUI saveFileDateLabel;

    public const string MODIFIED_INDICATOR = "modified";

    public void SetSaveGame(SaveState.SaveMetadata saveMetaData)
    {
        bool customRuleset = saveMetaData.IsCustomGame();
        for (int i = 0; i < customModeSetup.Length; i++)
        {
            // DefaultColor is captured in Awake. If SetSaveGame ran before Awake, non-custom saves
            // would get the struct's default colour.
            customModeSetup[i].Graphic.color = customRuleset ? customModeSetup[i].Color : customModeSetup[i].DefaultColor;
        }

        saveFileNameLabel.text = SaveState.GetSaveFileDisplayName(saveMetaData, true);
        gameModeLabel.text = SaveState.GetPresetNameFromSaveMeta(saveMetaData);
        SaveState.GetSaveFileDateTime(saveMetaData, out string dateString, out string timeString);
        // Date and time are placed on separate lines of a single label.
        saveFileDateLabel.text = dateString + "\n" + timeString;
    }

    void Awake()
    {
        // Whatever colour each graphic has at startup is saved here, so it can be restored when a
        // save is not a custom game.
        for (int i = 0; i < customModeSetup.Length; i++)
        {
            customModeSetup[i].DefaultColor = customModeSetup[i].Graphic.color;
        }
    }

    [System.Serializable]
    private struct CustomModeColorSetup
    {
        public Graphic Graphic;
        public Color Color;
        /// <summary>
        /// This field is hidden in the inspector because it is filled at runtime from the graphic's
        /// own colour, not set by hand.
        /// </summary>
        [HideInInspector] public Color DefaultColor;
    }
}
