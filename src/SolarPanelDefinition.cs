/*
 * Configures solar panels: new instances are marked as generators with full power satisfaction,
 * and on build each panel binds to the nearest solar crystal whose power radius covers it. The
 * output is scaled down linearly with distance from that crystal and stored on the instance for
 * SolarPanelInstance to use each tick.
 */
using UnityEngine;
using UnityEngine.Jobs;

public class SolarPanelDefinition : MachineDefinition<SolarPanelInstance, SolarPanelDefinition>
{
    public override MachineTypeEnum GetInstanceType() { return MachineTypeEnum.SolarPanel; }

    public override void InitInstance(ref SolarPanelInstance newInstance)
    {
        base.InitInstance(ref newInstance);

        newInstance.powerInfo.isGenerator = true;
        // Satisfaction 1 lets SimUpdate pass the full generated power through unscaled.
        newInstance.powerInfo.powerSatisfaction = 1f;
    }

    public override void OnBuild(MachineInstanceRef<SolarPanelInstance> instRef, in SaveState.BuildableSaveData saveData)
    {
        base.OnBuild(instRef, saveData);
        ref var myInstance = ref instRef.Get();

        var instances = GameState.instance.solarCrystals;
        SolarEntity nearest = null;
        float nearestDist = 0;
        // Only crystals whose radius reaches the panel centre count; on equal distances the first
        // one found is kept because the comparison is strict.
        foreach (var entity in instances)
        {
            var dist = Vector3.Distance(entity.transform.position, myInstance.gridInfo.Center);
            if (dist <= entity.powerRadius)
            {
                if (nearest == null)
                {
                    nearest = entity;
                    nearestDist = dist;
                }
                else if (dist < nearestDist)
                {
                    nearest = entity;
                    nearestDist = dist;
                }
            }
        }

        myInstance.nearestEntity = nearest;
        //Calculate fraction outside here
        if(nearest != null)
        {
            // Linear falloff: radius 10 and distance 4 give 1 - 0.4 = 0.6, so a crystal output of
            // 100 yields 60.
            var fraction = 1 - (nearestDist / nearest.powerRadius);
            myInstance.distanceModdedPower = nearest.powerOutput * fraction;
        }
        else
        {
            // Outside every crystal's radius the panel produces nothing.
            myInstance.distanceModdedPower = 0;
        }
    }
}
