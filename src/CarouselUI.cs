/*
 * Carousel header that steps between registered menus. Menus register in order, and that order
 * sets their indices. Opening makes the header canvas visible and selects a menu index; Refresh
 * then opens the chosen menu and closes each other open one. Page left and right move to the next
 * menu that is not grayed out, wrapping at the ends. Closing hides the canvas and resets the index
 * to -1.
 */
using TMPro;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class CarouselUI : MonoBehaviour {
    [System.Serializable]
    public class CarouselMenuInfo {
        public CarouselMenu myMenu;
        public string menuTitleHash;

        public CarouselMenuInfo(CarouselMenu newMenu, string newTitleHash) {
            myMenu = newMenu;
            menuTitleHash = newTitleHash;
        }
    }

    [SerializeField] Canvas _myCanvas;
    [SerializeField] RectTransform topLevelRect;

    [Header("MKB and Controller Groups")]
    [SerializeField] protected List<CanvasGroup> controllerCGs = new List<CanvasGroup>();
    [SerializeField] protected List<CanvasGroup> mkbCGs = new List<CanvasGroup>();

    /// <summary>
    /// Registration order sets each menu's index and the paging order.
    /// </summary>
    [System.NonSerialized] public List<CarouselMenuInfo> carouselMenus = new List<CarouselMenuInfo>();
    int numCarouselMenus { get { return carouselMenus.Count; } }
    [SerializeField] GameObject leftControllerPrompt;
    [SerializeField] GameObject rightControllerPrompt;

    /// <summary>
    /// -1 means no menu is selected, as after closing.
    /// </summary>
    int menuIndex = -1, tempQuickAccessIndex = -1;
    bool _isOpen;
    /// <summary>
    /// The quick-access index comes from GameState, so it follows saved state rather than this
    /// header.
    /// </summary>
    int quickAccessIndex { get { return GameState.instance.quickAccessMenuIndex; } }
    public CarouselMenu quickAccessMenu {
        get {
            // An out-of-range stored index yields null instead of throwing.
            if (quickAccessIndex >= 0 && quickAccessIndex < numCarouselMenus) {
                return carouselMenus[quickAccessIndex].myMenu;
            }
            return null;
        }
    }
    public int CurrentMenuIndex { get { return menuIndex; } }
    public GameObject LeftControllerPrompt { get { return leftControllerPrompt; } }
    public GameObject RightControllerPrompt { get { return rightControllerPrompt; } }
    public bool isOpen { get { return _isOpen; } }

    #region Overrides
    protected void Start() {
        if (UIManager.instance == null) {
            Debug.LogError("No UIManager found when trying to register carousel header", this);
            return;
        }

        UIManager.instance.RegisterCarouselHeader(this, topLevelRect);
    }
    #endregion

    #region External Functions
    public void InitCameraReference(Camera cam) {
        if (_myCanvas != null) {
            _myCanvas.worldCamera = cam;
        }
    }
    public void RegisterMenuToList(CarouselMenu menu, string titleHash) {
        carouselMenus.Add(new CarouselMenuInfo(menu, titleHash));
    }
    public void OpenCarouselMenu(UIMenu menu) {
        int menuIndexToOpen = GetMenuIndex(menu);
        // Reopening the menu already shown is a no-op, so the input groups and canvas are not
        // reset.
        if (isOpen == true && menuIndex == menuIndexToOpen) {
            return;
        }

        // Shows the controller or mouse/keyboard prompt groups to match the current input mode
        // when opening.
        ToggleMouseOrControllerGroups(FlowManager.instance.useController);
        _myCanvas.enabled = true;
        _isOpen = true;
        SetMenuIndex(menuIndexToOpen);
    }
    public void CloseCarouselMenu() {
        if (isOpen == false) {
            return;
        }

        _myCanvas.enabled = false;
        _isOpen = false;

        // Resetting the index makes the next open always count as a change, so Refresh runs.
        menuIndex = -1;
        UIManager.instance.hud.notificationBar.RefreshCarouselButtonHighlights();
    }
    #endregion

    #region Core Logic
    void Refresh() {
        for (int i = 0; i < numCarouselMenus; i++) {
            CarouselMenu currentMenu = carouselMenus[i].myMenu;
            bool shouldBeOpen = i == menuIndex;
            // Menus already in the right state are left alone to avoid repeat open or close calls.
            if (shouldBeOpen) {
                if (!currentMenu.isOpen) {
                    currentMenu.Open();
                }
            } else {
                if (currentMenu.isOpen) {
                    currentMenu.Close();
                }
            }
        }

        UIManager.instance.hud.notificationBar.RefreshCarouselButtonHighlights();
    }

    public void ProcessInput() {
        if (isOpen) {
            if (InputHandler.instance.UIPageRight) {
                TryIncrementCarouselMenu();
            }
            if (InputHandler.instance.UIPageLeft) {
                TryDecrementCarouselMenu();
            }
        }
    }

    /// <summary>
    /// Linear search by Equals; -1 when the menu was never registered.
    /// </summary>
    public int GetMenuIndex(UIMenu menu) {
        int menuIndex = -1;
        for (int i = 0; i < numCarouselMenus; i++) {
            if (carouselMenus[i].myMenu.Equals(menu)) {
                menuIndex = i;
                break;
            }
        }
        return menuIndex;
    }
    void SetMenuIndex(int index) {
        int cachedIndex = menuIndex;
        // An invalid index (including -1 from an unregistered menu) is logged and the previous
        // selection is kept.
        if (index >= 0 && index < numCarouselMenus) {
            menuIndex = index;
        } else {
            Debug.LogError($"Out of bounds carousel menu index {index}. Keeping menu index as {menuIndex}");
        }

        // Refresh runs only when the selection really changed.
        if (cachedIndex != menuIndex) {
            Refresh();
        }
    }
    void TryIncrementCarouselMenu() {
        int newIndex = menuIndex;
        // Tries each offset up to the full count; with 5 menus at index 3 it checks 4, 0, 1, 2,
        // then 3 itself.
        for (int i = 1; i <= numCarouselMenus; i++) {
            newIndex = (menuIndex + i) % numCarouselMenus;
            if (!carouselMenus[newIndex].myMenu.ShouldGrayOut()) {
                break;
            }
        }
        // If every other menu is grayed out the scan ends back at the current index, so nothing
        // changes.
        if (newIndex != menuIndex) {
            SetMenuIndex(newIndex);
        }
        // The tick plays on every page press, even when the selection did not move.
        Player.instance.audio.carouselMenuChangeTick.PlayRandomClip(true);
    }

    void TryDecrementCarouselMenu() {
        int newIndex = menuIndex;
        for (int i = 1; i <= numCarouselMenus; i++) {
            // Adding the count keeps the remainder non-negative: from index 0 with 5 menus, i = 1
            // gives 4.
            newIndex = (menuIndex - i + numCarouselMenus) % numCarouselMenus;
            if (!carouselMenus[newIndex].myMenu.ShouldGrayOut()) {
                break;
            }
        }
        if (newIndex != menuIndex) {
            SetMenuIndex(newIndex);
        }
        Player.instance.audio.carouselMenuChangeTick.PlayRandomClip(true);
    }

    /// <summary>
    /// Exactly one of the two group lists is enabled at a time.
    /// </summary>
    protected void ToggleMouseOrControllerGroups(bool useController) {
        foreach (var cg in controllerCGs) {
            cg.ToggleEverything(useController);
        }
        foreach (var cg in mkbCGs) {
            cg.ToggleEverything(!useController);
        }
    }
    #endregion
}
