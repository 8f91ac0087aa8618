/*
 * Base for menus in the carousel: it registers itself as a carousel menu with UIManager, opens and
 * closes through UIManager, and refuses to open with an error sound when grayed out. Each late
 * update it pushes the notification count and disabled state for its menu type to its header icon.
 * It also supplies the keyboard binding text for opening the menu and refreshes that text when the
 * control mapper closes.
 */
using UnityEngine;
using UnityEngine.UI;

public abstract class CarouselMenu : UIMenu {

    /// <summary>
    /// Values index GameState.newMenuNotificationCount, so that array needs an entry for each value
    /// used as a menuType.
    /// </summary>
    public enum CarouselMenuType {
        None,
        TechTree,
        Databank,
        Log,
        Journal,
        Crafting,
        Guide,
        Power,
        Echosketch,
        MAX_NUM_MENUS
    }

    [System.NonSerialized] public string carouselTitle;
    public string carouselTitleHash;
    public CarouselMenuType menuType;
    public Sprite menuIcon;
    [System.NonSerialized] public NotificationMenuIconUI menuIconUI;

    GameState gs;

    protected override void RegisterMenu() {
        UIManager.instance.RegisterCarouselMenu(this);
    }

    #region External Functions
    public virtual void Open() {
        // A grayed-out menu stays closed and only plays the error clip.
        if (ShouldGrayOut() == false) {
            UIManager.instance.OpenMenu(this);
        } else {
            Player.instance.audio.error.PlayRandomClip(true);
        }
    }
    public virtual void Close(bool closeCarousel = false) {
        UIManager.instance.CloseMenu(this, closeCarousel);
    }
    public virtual bool CanPressControllerWestButton() { return true; }
    #endregion

    #region Overrides
    protected virtual void LateUpdate() {
        // Icon updates are skipped during scene transitions, when GameState may not be available.
        if (FlowManager.isTransitioning) { return; }

        if (gs == null) { gs = GameState.instance; }

        // The icon is assigned from outside; until then nothing is updated.
        if (menuIconUI != null) {
            menuIconUI.SetNotificationCount(gs.newMenuNotificationCount[(int)menuType]);
            menuIconUI.SetDisabled(ShouldGrayOut());
        }
    }
    #endregion
    #region External Functions
    public string GetKBMenuOpenInput() {
        // Removing first keeps one subscription however often this is called, since removing a
        // handler that is not subscribed does nothing.
        InputHandler.instance.ControlMapperClosed -= InputRemappedCallback;
        InputHandler.instance.ControlMapperClosed += InputRemappedCallback;
        return InputHandler.instance.GetMenuInput(this.menuType);
    }

    public void InputRemappedCallback() {
        menuIconUI.SetKBInputText(InputHandler.instance.GetMenuInput(this.menuType));
    }
    #endregion
}
