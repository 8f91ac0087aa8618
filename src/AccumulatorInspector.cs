/*
 * Holds an accumulator inspector's panel size, which defaults to 250 by 90, and a MachineStats
 * display reference.
 */
using UnityEngine;
using TMPro;
using UnityEngine.Serialization;

public class AccumulatorInspector : InspectorItem
{
    public override Vector2 inspectorSize
    {
        get { return _inspectorSize; }
    }


    [SerializeField]
    private Vector2 _inspectorSize = new Vector2(250, 90);

    public MachineStats machineStats;
}
