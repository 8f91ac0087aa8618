/*
 * A waypoint management menu that registers itself with UIManager at Start, opens and closes
 * through UIManager with inspect sounds, and closes on UI cancel while it is focused and open.
 */
using UnityEngine;

public class WaypointManagementMenu : UIMenu
{
  protected override void Start()
  {
    // The base Start runs first, so the menu registration it may do happens before this reference
    // is stored.
    base.Start();
    UIManager.instance.waypointManagementMenu = this;
  }
  public void Open()
  {
    // The sound plays only on a real open, but OpenMenu is called either way.
    if (!this.isOpen)
    {
      Player.instance.audio.inspectMachine.PlayRandomClip(true);
    }
    UIManager.instance.OpenMenu(this, true, true);
  }
  public void Close()
  {
    if (this.isOpen)
    {
      Player.instance.audio.exitInspectMachine.PlayRandomClip(true);
    }
    UIManager.instance.CloseMenu(this, true);
  }

  public override void ProcessInput()
  {
    // Input is ignored unless this menu is both open and focused.
    if (!this.hasFocus || !this.isOpen)
    {
      return;
    }

    ProcessJoystick();
    ProcessButtonPresses();
  }

  private void ProcessJoystick()
  {
  }

  private void ProcessButtonPresses()
  {
    if (InputHandler.instance.UICancel)
    {
      this.Close();
      // Returns after closing so that no later button handling runs on a closed menu.
      return;
    }
  }

  public override void SoftRefresh()
  {

  }
}
