using UnityEngine;

#if UNITY_EDITOR
    using UnityEditor;
#endif

public class SafeSpeedTriggerZone : TriggerZone {

    public static int numSafeSpeedZonesPlayerIsIn = 0;
    public static bool isEnabled = false;

    public override bool processLocally {
        get {
            return true;
        }
    }

    public override void OnPlayerEnter() {
        numSafeSpeedZonesPlayerIsIn++;
        SetSprintState(numSafeSpeedZonesPlayerIsIn > 0);
    }

    public override void OnPlayerExit() {
        numSafeSpeedZonesPlayerIsIn--;

        SetSprintState(numSafeSpeedZonesPlayerIsIn > 0);
    }

    /// <summary>
    /// On will enable safe sprint mode, while off will disable it.
    /// </summary>
    private void SetSprintState(bool isOn) {
        if (isEnabled != isOn) {
            if (isOn) {
                Player.instance.fpcontroller.SetRunToggleState(false);
                InputHandler.instance.sprintInputBlocked = true;
                UIManager.instance.systemLog.FlashWarning(WarningSystemMessage.WarningType.SafeSprintEnabled);
            } else {
                InputHandler.instance.sprintInputBlocked = false;
                UIManager.instance.systemLog.FlashWarning(WarningSystemMessage.WarningType.SafeSprintDisabled);
            }
            isEnabled = isOn;
        }

    }

}
