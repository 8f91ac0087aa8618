// Stands in for Unity's UnityEngine.Assertions (Assert). src/ only imports the namespace; no member is called.
namespace UnityEngine.Assertions
{
	public static class Assert { }
}
