/*
 * Drives the software cursor canvas. It registers itself with the UI manager, sets the hardware
 * cursor texture, and follows the mouse each LateUpdate. The cursor shows at most one attachment:
 * a held resource stack, a toolbar item buffer, or nothing. The three Set methods switch that
 * mode, clear the other state and force a hard refresh. The raycaster is turned off whenever
 * controller input is in use, so the canvas stops taking pointer hits. The subscription to
 * controller changes is made in Start and removed in OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;

public class MouseUICanvas : MonoBehaviour
{
    [SerializeField] private Canvas myCanvas;
    [SerializeField] private GraphicRaycaster myRaycaster;
    [SerializeField] private RectTransform canvas;
    [SerializeField] private RectTransform topLevelRect;

    [HeaderAttribute("Cursor Visuals")]
    [SerializeField] RectTransform cursor;
    [SpaceAttribute(10f)]
    [SerializeField] InventoryResourceSlotUI mouseStack;
    [SpaceAttribute(10f)]
    [SerializeField] ToolbarSlotUI toolbarBuffer;
    [SerializeField] private CursorData cursorData = null;


    public enum CursorMode
    {
        MOUSE_STACK,
        TOOLBAR_BUFFER,
        NONE
    }

    /// <summary>
    /// Chooses which attachment a hard refresh shows. The held stack and the toolbar buffer are
    /// only shown in their own mode.
    /// </summary>
    private CursorMode cursorMode = CursorMode.NONE;
    private ResourceStack _heldStack = ResourceStack.CreateEmptyStack();
    private ResourceInfo _toolbarBuffer = null;

    public void Refresh(bool hardRefresh = false)
    {
        // Hardware cursor visibility is set from the UI manager on every refresh, including the
        // per-frame soft refresh.
        bool mouseIsVisible = UIManager.instance.showCursor;
        Cursor.visible = mouseIsVisible;

        if (mouseIsVisible)
        {
            Vector3 cachedPosition = Input.mousePosition;
            // Screen pixels are scaled into canvas units. A 1920×1080 screen with a 960×540 canvas
            // puts the mouse at (960, 540) at (480, 270).
            cursor.anchoredPosition = new Vector2(cachedPosition.x * canvas.sizeDelta.x / Screen.width, cachedPosition.y * canvas.sizeDelta.y / Screen.height);
        }

        // Attachment visuals change only on a hard refresh, so the per-frame refresh only moves
        // the cursor.
        if (hardRefresh)
        {
            switch (cursorMode)
            {
                case CursorMode.MOUSE_STACK:
                    toolbarBuffer.gameObject.SetActive(false);
                    // An empty stack in stack mode hides the slot instead of showing a zero count.
                    if (!_heldStack.isEmpty)
                    {
                        mouseStack.gameObject.SetActive(true);
                        mouseStack.Set(_heldStack.info, _heldStack.count);
                    }
                    else
                    {
                        mouseStack.gameObject.SetActive(false);
                    }
                    break;
                case CursorMode.TOOLBAR_BUFFER:
                    mouseStack.gameObject.SetActive(false);
                    if (_toolbarBuffer != null)
                    {
                        toolbarBuffer.Set(_toolbarBuffer, -1, true);
                        toolbarBuffer.gameObject.SetActive(true);
                    }
                    else
                    {
                        toolbarBuffer.gameObject.SetActive(false);
                    }
                    break;
                default:
                    mouseStack.gameObject.SetActive(false);
                    toolbarBuffer.gameObject.SetActive(false);
                    break;
            }
        }
    }

    public void SetCursorToNull()
    {
        cursorMode = CursorMode.NONE;
        // Each setter resets the other attachment's state along with the mode, so stale data
        // cannot show up if the mode later changes.
        _heldStack = ResourceStack.CreateEmptyStack();
        _toolbarBuffer = null;
        Refresh(true);
    }

    public void SetCursorToolbarBuffer(ResourceInfo toolbarBuffer)
    {
        cursorMode = CursorMode.TOOLBAR_BUFFER;
        _heldStack = ResourceStack.CreateEmptyStack();
        _toolbarBuffer = toolbarBuffer;
        Refresh(true);
    }

    public void SetCursorResourceStack(in ResourceStack mouseStack)
    {
        cursorMode = CursorMode.MOUSE_STACK;
        _heldStack = mouseStack;
        _toolbarBuffer = null;
        Refresh(true);
    }

    private void Start()
    {
        // The cursor canvas registers as a non-menu canvas and exposes itself as cursorUI before
        // anything else uses it.
        UIManager.instance.RegisterNonMenuCanvas(myCanvas, topLevelRect, false);
        UIManager.instance.cursorUI = this;
        Cursor.SetCursor(cursorData.texture, cursorData.hotspot, UnityEngine.CursorMode.Auto);
        Refresh(true);
        
        InputHandler.instance.ActiveControllerChanged += HandleControllerChanged;
        // The handler is also called straight away, so the raycaster matches the input mode in use
        // at startup, not just after a change.
        HandleControllerChanged();
    }

    private void OnDestroy()
    {
        InputHandler.instance.ActiveControllerChanged -= HandleControllerChanged;
    }

    private void HandleControllerChanged()
    {
        bool useController = FlowManager.instance.useController || InputHandler.instance.forceController;
        // Pointer raycasts on this canvas are off when the controller is active or forced.
        myRaycaster.enabled = !useController;
    }

    private void LateUpdate()
    {
        // A soft refresh each frame, after Update, keeps the cursor graphic on the latest mouse
        // position.
        Refresh();
    }

    
    [System.Serializable]
    public class CursorData
    {
        /// <summary>
        /// The texture and hotspot are passed to Cursor.SetCursor in Start. The hotspot is the
        /// point in the texture that counts as the click position.
        /// </summary>
        public Texture2D texture;
        public Vector2 hotspot;
    }
}
