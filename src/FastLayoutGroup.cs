using UnityEngine;

/// <summary>
/// Lines up the active children of its RectTransform in a row or a column, each placed after the
/// last by its own size plus the spacing. Unlike Unity's layout groups it only lays out when
/// ForceUpdate is called (and when enabled), so prompts that come and go can be packed on demand.
/// </summary>
public class FastLayoutGroup : MonoBehaviour
{
    public enum Direction
    {
        LeftToRight,
        RightToLeft,
        TopToBottom,
        BottomToTop,
    }

    [SerializeField] private Direction direction = Direction.LeftToRight;
    [Tooltip("Gap between two children.")]
    [SerializeField] private float spacing = 10f;
    [Tooltip("Gap before the first child, from the edge the layout starts at.")]
    [SerializeField] private float padding = 0f;

    private void OnEnable()
    {
        ForceUpdate();
    }

    public void ForceUpdate()
    {
        Transform parent = transform;
        float offset = padding;
        for (int i = 0, count = parent.childCount; i < count; i++)
        {
            RectTransform child = parent.GetChild(i) as RectTransform;
            if (child == null || !child.gameObject.activeSelf)
            {
                continue;
            }

            Vector2 size = child.rect.size;
            Vector2 pivot = child.pivot;
            Vector2 position = child.anchoredPosition;
            // Each child's pivot sits at its own offset along the axis, so children of any pivot
            // line up edge to edge.
            switch (direction)
            {
                case Direction.LeftToRight:
                    position.x = offset + size.x * pivot.x;
                    offset += size.x + spacing;
                    break;
                case Direction.RightToLeft:
                    position.x = -(offset + size.x * (1f - pivot.x));
                    offset += size.x + spacing;
                    break;
                case Direction.TopToBottom:
                    position.y = -(offset + size.y * (1f - pivot.y));
                    offset += size.y + spacing;
                    break;
                case Direction.BottomToTop:
                    position.y = offset + size.y * pivot.y;
                    offset += size.y + spacing;
                    break;
            }
            child.anchoredPosition = position;
        }
    }
}
