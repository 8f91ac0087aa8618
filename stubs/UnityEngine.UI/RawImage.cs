// Stands in for Unity's UnityEngine.UI (RawImage: shows a texture; holds it, draws nothing).
namespace UnityEngine.UI
{
	public class RawImage : Graphic
	{
		[SerializeField] Texture m_Texture;

		public Texture texture
		{
			get { return m_Texture; }
			set { m_Texture = value; }
		}
	}
}
