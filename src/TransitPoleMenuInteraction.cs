using UnityEngine;

public class TransitPoleMenuInteraction : MachineMenuInteraction
{
  /// <summary>
  /// The pole menu opens only for a valid transit pole reference that has a depot.
  /// </summary>
  public override bool interactable
  {
    get
    {
      // Fail if this machine isn't a transit pole
      if (myMachineRef.typeIndex != MachineTypeEnum.TransitPole)
      {
        return false;
      }

      // Fail if the machine reference is invalid
      else if (!myMachineRef.IsValid())
      {
        return false;
      }

      // Get the transit pole
      TransitPoleInstance transitPole = this.myMachineRef.Get<TransitPoleInstance>();

      // Return whether the transit pole has a nearby depot
      return transitPole.HasDepot();
    }
  }
}
