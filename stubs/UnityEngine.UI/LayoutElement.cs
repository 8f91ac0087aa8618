// Stands in for Unity's UnityEngine.UI (LayoutElement: per-element layout settings, held only).
namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public class LayoutElement : MonoBehaviour
	{
		[SerializeField] bool m_IgnoreLayout;

		public virtual bool ignoreLayout
		{
			get { return m_IgnoreLayout; }
			set { m_IgnoreLayout = value; }
		}
	}
}
