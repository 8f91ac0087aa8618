/*
 * Exposes the log entry's playback Button to its card; Set makes it clickable or not according to
 * the given flag.
 */
using FMODUnity;
using UnityEngine;
using UnityEngine.UI;
using static NarrativeEntryData;

public class LogEntryPlaybackButton : MonoBehaviour
{
    [SerializeField]
    private GameObject playIcon;
    [SerializeField]
    private GameObject pauseIcon;

    [SerializeField]
    private Button _button;

    public Button button => this._button;

    public void Set(bool showPlayIcon)
    {
        this.button.interactable = showPlayIcon;
    }
}
