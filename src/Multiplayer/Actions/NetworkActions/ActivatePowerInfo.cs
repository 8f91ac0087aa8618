/*
 * Carries a list of machine ids to clients and tops up the power duration of every generator among
 * them. ProcessOnClient calls ActivatePower, which looks up each id through MachineManager. It
 * skips ids that are not PowerGeneratorInstance and changes the stored generator through a ref. It
 * returns whether any id matched a generator.
 */
using UnityEngine;

namespace Multiplayer.Actions.NetworkActions
{
    [System.Serializable]
    public class ActivatePowerInfo : NetworkActionInfo
    {
        public uint[] machineIDs;

        public override void ProcessOnClient()
        {
            ActivatePower();
        }

        public bool ActivatePower()
        {
            bool anyGenerators = false;
            foreach (var machineID in machineIDs)
            {
                IMachineInstanceRef machineInstance;
                MachineManager.instance.GetRefFromId(machineID, out machineInstance);
                if (machineInstance.VerifyType<PowerGeneratorInstance>())
                {
                    ref PowerGeneratorInstance generatorInstance = ref machineInstance.Cast<PowerGeneratorInstance>().Get();
                    // Max only ever raises the remaining duration. For example, 50 with a crank
                    // value of 30 stays 50, while 10 becomes 30.
                    generatorInstance.curPowerDuration = Mathf.Max(generatorInstance.curPowerDuration, generatorInstance.manualCrankPowerDurationForPlayer);
                    if (!anyGenerators)
                    {
                        anyGenerators = true;
                    }
                }
            }

            return anyGenerators;
        }

        public override string ToString()
        {
            string machineIds = "";
            for (int i = 0; i < machineIDs.Length; i++)
            {
                // The comma goes only between entries, so ids {3, 7} give "3,7" and an empty array
                // gives "".
                machineIds += $"{machineIDs[i]}{(i < machineIDs.Length - 1 ? "," : "")}";
            }
            return base.ToString() + "ActivatePowerInfo: tick: " + tick + ", machineIDs: " + machineIds;
        }
    }
}
