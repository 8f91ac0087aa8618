/*
 * A header for one group of recipes: it exposes the transform that holds the group's slot grid and
 * its own rect, and fills its title from a schematics sub-header.
 */
using UnityEngine;
using TMPro;

public class RecipeGroupUI : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI title;

    [SerializeField]
    private Transform _gridParent;
    public Transform gridParent { get { return _gridParent; } }

    [SerializeField]
    private RectTransform _rect;
    public RectTransform rect { get { return _rect; } }

    public void Set(SchematicsSubHeader header)
    {
        WELVEREL_Utils.SetLocFormatString(title, header.title);
    }
}
