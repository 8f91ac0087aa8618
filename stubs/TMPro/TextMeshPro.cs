// Stands in for TextMesh Pro's TMPro.TextMeshPro (text in the world; holds its string, draws nothing).
namespace TMPro
{
	public class TextMeshPro : TMP_Text
	{
	}
}
