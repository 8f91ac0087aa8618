/*
 * Network payload for cheats, carried either as a key or as a named cheat code. ProcessOnClient
 * applies both through two independent switches, so one info can trigger a key cheat and a code
 * cheat together. Keys not listed in the first switch do nothing there.
 */
using UnityEngine;

namespace Multiplayer.Actions.NetworkActions
{
    [System.Serializable]
    public class CheatInfo : NetworkActionInfo
    {
        [System.Serializable]
        public enum ECheatCode
        {
            /// <summary>
            /// The default value, so an info built without a code triggers no code cheat.
            /// </summary>
            None = 0,
            DiscoverAndUnlockAllTech = 1,
            GiveAllScans = 2
        }
        public KeyCode keyPressed;
        public ECheatCode cheatCode;
        
        public override void ProcessOnClient()
        {
            // separated the logic so the method can be called by a function cheat code separately
            switch (keyPressed)
            {
                case KeyCode.A:
                    TechTreeState.instance.ScanAllAvailableTech();
                    break;
                case KeyCode.U:
                    TechTreeState.instance.UnlockAllAvailableTech();
                    break;
                case KeyCode.D:
                    TechTreeState.instance.DiscoverNextResearchTier();
                    break;
                case KeyCode.S:
                    TechTreeState.instance.UndiscoverNextResearchTier();
                    break;
                case KeyCode.Z:
                    GridManager.instance.ClearAllProtectionZonesCheat();
                    break;
            }

            switch (cheatCode)
            {
                case ECheatCode.DiscoverAndUnlockAllTech:
                    // Discovery runs with true before unlocking, so the unlock step acts on the
                    // tech that was just discovered.
                    TechTreeState.instance.DiscoverNextResearchTier(true);
                    TechTreeState.instance.UnlockAllAvailableTech();
                    break;
                case ECheatCode.GiveAllScans:
                    TechTreeState.instance.ScanAllAvailableTech();
                    break;
            }
        }

        public override string ToString()
        {
            // The cheatCode is not shown here.
            return base.ToString() + "CheatInfo: keyPressed: " + keyPressed;
        }
    }
}
