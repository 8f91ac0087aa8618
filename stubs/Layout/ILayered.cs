// Stands in for the Layout GUI library bundled with Voxeland 5 (ILayered).
namespace Layout
{
	/// <summary>A list shown as layers in an inspector: drawn, added, removed and reordered by number.</summary>
	public interface ILayered
	{
		int selected { get; set; }
		bool expanded { get; set; }
		void OnLayerHeader(Layout layout, int num);
		void OnLayerGUI(Layout layout, int num);
		void AddLayer(int addPos);
		void RemoveLayer(int num);
		void SwitchLayers(int num1, int num2);
	}
}
