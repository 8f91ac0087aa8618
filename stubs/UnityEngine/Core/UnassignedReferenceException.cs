// Stands in for Unity's UnityEngine.UnassignedReferenceException: thrown where a serialized reference was never assigned.
namespace UnityEngine
{
	public class UnassignedReferenceException : System.Exception
	{
		public UnassignedReferenceException(string message) : base(message)
		{
		}
	}
}
