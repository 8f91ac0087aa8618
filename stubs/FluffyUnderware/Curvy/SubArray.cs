// Stands in for Curvy Splines' SubArray (FluffyUnderware.Curvy): an array and how many of its items are in use.
namespace FluffyUnderware.Curvy
{
	public struct SubArray<T>
	{
		public T[] Array;
		public int Count;

		public SubArray(T[] array, int count)
		{
			Array = array;
			Count = count;
		}
	}
}
