using System;
using UnityEngine;

/// <summary>
/// Preview belts of another player, applied to the local ConveyorBuilder on receiving peers.
/// </summary>
[Serializable]
public class TempConveyorInfo : NetworkActionInfo
{
    public ConveyorBuilder.TempBeltData[] beltDatas;
    public bool canBuildHere;

    public string ownerID;

    public override void ProcessOnClient()
    {
        //loading the game causes errors here where the builder is null, so just don't do anything during the transition.
        if (!FlowManager.isTransitioning)
        {
            ((ConveyorBuilder)Player.instance.builder.GetBuilderForType(BuilderInfo.BuilderType.ConveyorBuilder)).UpdateNetworkTempBelts(this);
        }
    }
}
