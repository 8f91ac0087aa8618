// Stands in for Unity's UnityEngine.UI (GraphicRaycaster: finds UI under the pointer; nothing is drawn headless, so it finds nothing).
namespace UnityEngine.UI
{
	[RequireComponent(typeof(Canvas))]
	public class GraphicRaycaster : MonoBehaviour
	{
	}
}
