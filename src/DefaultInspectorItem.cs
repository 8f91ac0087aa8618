/*
 * Gives the inspector a serialized size and adds no content of its own.
 */
using UnityEngine;

public class DefaultInspectorItem : InspectorItem
{
    [SerializeField] private Vector2 _inspectorSize = new Vector2(250f, 40f);
    public override Vector2 inspectorSize
    {
        get { return _inspectorSize; }
    }
}
