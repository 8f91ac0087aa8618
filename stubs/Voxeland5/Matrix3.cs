// Stands in for the Voxeland 5 plug-in (Matrix3).
using System;

namespace Voxeland5
{
	/// <summary>
	/// Values over a box of blocks. The indexer takes block coordinates (the box's offset is
	/// subtracted); the array runs x fastest, then y, then z.
	/// </summary>
	[Serializable]
	public class Matrix3<T>
	{
		public CoordCube cube;
		public T[] array;

		public Matrix3(int offsetX, int offsetY, int offsetZ, int sizeX, int sizeY, int sizeZ)
		{
			cube = new CoordCube(offsetX, offsetY, offsetZ, sizeX, sizeY, sizeZ);
			array = new T[sizeX * sizeY * sizeZ];
		}

		/// <summary>Wraps the given array (not copied); it must hold sizeX * sizeY * sizeZ values.</summary>
		public Matrix3(int offsetX, int offsetY, int offsetZ, int sizeX, int sizeY, int sizeZ, T[] array)
		{
			if (array == null || array.Length < sizeX * sizeY * sizeZ)
				throw new ArgumentException("The array is smaller than the matrix");
			cube = new CoordCube(offsetX, offsetY, offsetZ, sizeX, sizeY, sizeZ);
			this.array = array;
		}

		public Matrix3(CoordCube cube)
		{
			this.cube = cube;
			array = new T[cube.Count];
		}

		public T this[int x, int y, int z]
		{
			get { return array[cube.GetPos(x, y, z)]; }
			set { array[cube.GetPos(x, y, z)] = value; }
		}

		public void Fill(T value)
		{
			for (int i = 0; i < array.Length; i++)
				array[i] = value;
		}

		public Matrix3<T> Copy()
		{
			var copy = new Matrix3<T>(cube);
			Array.Copy(array, copy.array, Math.Min(array.Length, copy.array.Length));
			return copy;
		}
	}
}
