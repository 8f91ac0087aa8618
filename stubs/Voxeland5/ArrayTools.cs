// Stands in for the Voxeland 5 plug-in (ArrayTools).
using System;

namespace Voxeland5
{
	/// <summary>Grows and shrinks arrays in place.</summary>
	public static class ArrayTools
	{
		public static void Add<T>(ref T[] array, T element)
		{
			Insert(ref array, array == null ? 0 : array.Length, element);
		}

		public static void Insert<T>(ref T[] array, int pos, T element)
		{
			if (array == null)
				array = new T[0];
			pos = Math.Clamp(pos, 0, array.Length);
			var result = new T[array.Length + 1];
			Array.Copy(array, 0, result, 0, pos);
			result[pos] = element;
			Array.Copy(array, pos, result, pos + 1, array.Length - pos);
			array = result;
		}

		public static void RemoveAt<T>(ref T[] array, int pos)
		{
			if (array == null || pos < 0 || pos >= array.Length)
				return;
			var result = new T[array.Length - 1];
			Array.Copy(array, 0, result, 0, pos);
			Array.Copy(array, pos + 1, result, pos, array.Length - pos - 1);
			array = result;
		}

		public static void Switch<T>(T[] array, int num1, int num2)
		{
			if (array == null || num1 < 0 || num2 < 0 || num1 >= array.Length || num2 >= array.Length)
				return;
			T temp = array[num1];
			array[num1] = array[num2];
			array[num2] = temp;
		}
	}
}
