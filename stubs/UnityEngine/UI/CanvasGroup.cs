// Stands in for Unity's UnityEngine.CanvasGroup (alpha and interaction flags for a UI subtree).
namespace UnityEngine
{
	public sealed class CanvasGroup : Behaviour
	{
		float m_Alpha = 1f;

		public float alpha
		{
			get { return m_Alpha; }
			set { m_Alpha = Mathf.Clamp01(value); }
		}

		public bool interactable = true;
		public bool blocksRaycasts = true;
	}
}
