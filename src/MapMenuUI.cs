/*
 * Map screen inside the carousel menu system. Opening it plays a sound, makes the canvas group
 * interactable, notifies the quest system and refreshes every button prompt. SoftRefresh keeps the
 * map camera active only while the menu is open, and drives a list of rotation animations from the
 * camera's zoom. The camera controller and zoom are read from Player.instance on each access, so
 * the player must exist whenever these members run.
 */
using System.Collections.Generic;
using UnityEngine;

public class MapMenuUI : CarouselMenu
{
    [SerializeField] ResourceInfo sonarMapInfo;
    [SerializeField] ButtonPromptUI[] buttonPrompts;
    [SerializeField] List<RotationAnim> rotationAnims;

    private MapCameraController mapCamController => Player.instance.mapCam;

    public MapCameraController GetMapCamController()
    {
        return Player.instance.mapCam;
    }

    private float currentZoomAmount => mapCamController.currentZoomAmount;

    private void OnEnable()
    {
        for (int a = 0, max = buttonPrompts.Length; a < max; a++)
        {
            buttonPrompts[a].UpdatePrompt();
        }
    }

    public override void ProcessInput()
    {
        if (InputHandler.instance.CloseMachineMenu)
        {
            Close(true);
        }
    }

    public override void SoftRefresh()
    {
        Camera cam = mapCamController.cam;
        // The map camera's object follows the menu's open state, so the camera renders only while
        // the map is shown.
        WELVEREL_Utils.ToggleActive(cam.gameObject, UIManager.instance.mapMenu.isOpen);
        if (UIManager.instance.mapMenu.isOpen)
        {
            // Update map cam visual effects.
            for (int i = 0; i < rotationAnims.Count; i++)
            {
                RotationAnim anim = rotationAnims[i];
                // Zoom is inverted before it is passed in. For example, a zoom of 0.25 gives a
                // time of 0.75. UpdateAnim clamps the time to 0..1, so out-of-range zoom values
                // are pinned to the ends of the animation.
                anim.UpdateAnim(1f - currentZoomAmount);
            }
        }
    }

    public override void OnOpen()
    {
        base.OnOpen();
        {
            // Quest progress tied to opening the map is reported after the base open logic has
            // run.
            PlayerQuestSystem.instance.OnOpenMenu(QuestStatusAction.QuestMenus.Map);
        }
        for (int a = 0, max = buttonPrompts.Length; a < max; a++)
        {
            buttonPrompts[a].UpdatePrompt();
        }
    }

    public override void Open()
    {
        // The sound plays only on a real transition from closed to open, so a repeated Open call
        // while already open stays silent.
        if (!isOpen)
        {
            Player.instance.audio.inspectMachine.PlayRandomClip();
        }

        WELVEREL_Utils.ToggleInteractable(canvasGroup, true);
        base.Open();
    }

    public override void Close(bool closeCarousel = false)
    {
        // The exit sound needs both an open menu and a request that also closes the carousel. A
        // plain Close only turns off interactivity.
        if (isOpen && closeCarousel)
        {
            Player.instance.audio.exitInspectMachine.PlayRandomClip();
        }

        WELVEREL_Utils.ToggleInteractable(canvasGroup, false);
        base.Close(closeCarousel);
    }

    /// <summary>
    /// Pairs a transform with start and end Euler angles. UpdateAnim maps its time through the
    /// curve and lerps between the two angle sets. A curve output of 0.5 sets the rotation halfway
    /// between them.
    /// </summary>
    [System.Serializable]
    public class RotationAnim
    {
        public Transform xfm;
        public Vector3 startEulerAngles;
        public Vector3 endEulerAngles;
        public AnimationCurve animCurve;

        public void UpdateAnim(float time)
        {
            time = Mathf.Clamp01(time);
            xfm.localRotation = Quaternion.Euler(Vector3.Lerp(startEulerAngles, endEulerAngles, animCurve.Evaluate(time)));
        }
    }
}
