/*
 * Lists the replay files that belong to one save and hands the user's pick back through a delegate
 * supplied by the caller. Open rebuilds the list from scratch each time. It destroys the old rows,
 * takes the save's actions-file name minus its first character as a key, and creates one
 * ReplayOption per matching replay, passing it this popup, the key and the filename. The save and
 * delegate stay held until Close, which clears only the save.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadReplayPopup : MonoBehaviour
{
    public delegate void LoadReplayDelegate(SaveState.SaveMetadata save, string replayFilename);

    public bool open => _open;

    [SerializeField]
    private CanvasGroup myCanvasGroup;

    [SerializeField]
    private RectTransform replayListContainer;

    [SerializeField]
    private ReplayOption replayOptionPrefab;

    private bool _open = false;

    private SaveState.SaveMetadata mySave;
    private LoadReplayDelegate loadReplay;

    public void Open(SaveState.SaveMetadata save, LoadReplayDelegate replayDelegate)
    {
        // A save with no actions file has nothing to list, so the popup stays shut and keeps
        // whatever delegate it had before.
        if (save.mpActionsFile == null || save.mpActionsFile.Length <= 0)
        {
            return;
        }
        mySave = save;
        foreach(Transform child in replayListContainer)
        {
            Destroy(child.gameObject);
        }

        string guid = save.mpActionsFile.Substring(1);


        foreach(string filename in SaveState.GetMatchingReplays(guid))
        {
            var option = Instantiate(replayOptionPrefab, replayListContainer);
            option.Init(this, guid, filename);
        }

        this.loadReplay = replayDelegate;

        WELVEREL_Utils.ToggleEverything(this.myCanvasGroup, true);
        this._open = true;
    }

    public void Close()
    {
        mySave = null;
        WELVEREL_Utils.ToggleEverything(this.myCanvasGroup, false);
        this._open = false;
    }

    public void Test()
    {
        loadReplay.Invoke(mySave, "test string");
    }

    /// <summary>
    /// Forwards the save captured by Open together with the chosen replay filename.
    /// </summary>
    public void ClickReplay(string replayName)
    {
        loadReplay.Invoke(mySave, replayName);
    }

}
