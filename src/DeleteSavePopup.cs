/*
 * Confirmation popup for deleting one save. Open stores the save metadata and a callback, writes
 * the prompt with the save's file name, and shows either mkbCG or controllerCG according to
 * FlowManager.instance.useController; Close clears the stored save and toggles the popup off.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DeleteSavePopup : MonoBehaviour
{
    [SerializeField] private CanvasGroup myCanvasGroup;
    [SerializeField] private TextMeshProUGUI text;
    [SerializeField] private CanvasGroup mkbCG;
    [SerializeField] private CanvasGroup controllerCG;
    
    private bool _open;
    public bool open => _open;
    
    private SaveState.SaveMetadata mySave;
    private System.Action saveDeletedCB;
    
    public void Open(SaveState.SaveMetadata save, System.Action onDeleteCallback)
    {
        mySave = save;
        saveDeletedCB = onDeleteCallback;
        
        WELVEREL_Utils.SetLocFormatString(text, 
            "Are you sure you want to permanently delete {0}?", mySave.fileName);
        
        WELVEREL_Utils.ToggleEverything(myCanvasGroup, true);
        WELVEREL_Utils.ToggleEverything(mkbCG, !FlowManager.instance.useController);
        WELVEREL_Utils.ToggleEverything(controllerCG, FlowManager.instance.useController);
        _open = true;
    }

    public void Close()
    {
        mySave = null;
        WELVEREL_Utils.ToggleEverything(myCanvasGroup, false);
        _open = false;
    }
    
    public void DeleteSave()
    {
        // After Close the stored save is null, so a repeated DeleteSave neither deletes nor
        // invokes the callback, but still closes.
        if (mySave != null)
        {
            SaveState.DeleteSave(mySave);
            saveDeletedCB?.Invoke();
        }
        
        Close();
    }
}
