// Stands in for Unity's UnityEngine.Experimental.Rendering.GraphicsFormat (texture formats by name).
namespace UnityEngine.Experimental.Rendering
{
	public enum GraphicsFormat { None = 0, R8G8B8A8_UNorm = 4, R16G16B16A16_UNorm = 52 }
}
