/*
 * One row in a replay list; it shows a cleaned file name and hands the full name back to its popup
 * when clicked.
 */
using UnityEngine;
using TMPro;

public class ReplayOption : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI description;
    private LoadReplayPopup parent;
    private string fileName;

    public void Init( LoadReplayPopup parent, string prefix, string fileName )
    {
        this.parent = parent;
        this.fileName = fileName;
        // E.g. prefix "r_" and "r_big_run.json" show "big run".
        description.text = fileName.Replace( prefix, "" ).Replace( '_', ' ' ).Replace( ".json", "" );
    }

    public void OnClick()
    {
        parent.ClickReplay( fileName );
    }
}
