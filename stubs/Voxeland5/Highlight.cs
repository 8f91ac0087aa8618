// Stands in for the Voxeland 5 plug-in (Highlight).
namespace Voxeland5
{
	/// <summary>The brush outline drawn over the terrain; nothing is drawn here, so it holds nothing.</summary>
	public class Highlight
	{
		public void Clear()
		{
		}
	}
}
