// Stands in for TextMesh Pro's TMPro.TextMeshProUGUI (UI text; holds its string, draws nothing).
namespace TMPro
{
	public class TextMeshProUGUI : TMP_Text
	{
	}
}
