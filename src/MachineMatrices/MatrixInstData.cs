using Unity.Mathematics;

namespace MachineMatrices
{
	/// <summary>
	/// One baked transform of a machine: its matrix local to its parent and the index of that
	/// parent in the same array (-1 for the machine's base). Parents come before their children.
	/// </summary>
	[System.Serializable]
	public struct MatrixInstData
	{
		public float4x4 localMatrix;
		public int parentIndex;
	}
}
