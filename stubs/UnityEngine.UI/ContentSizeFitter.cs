// Stands in for Unity's UnityEngine.UI (ContentSizeFitter: fits a rect to its content; no layout runs headless).
namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public class ContentSizeFitter : MonoBehaviour
	{
	}
}
