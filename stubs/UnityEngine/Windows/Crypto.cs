// Stands in for Unity's UnityEngine.Windows (Crypto). src/ only imports the namespace; no member is called.
namespace UnityEngine.Windows
{
	public static class Crypto { }
}
