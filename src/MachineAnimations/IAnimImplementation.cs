namespace MachineAnimations
{
	/// <summary>
	/// One animation of a machine part run by MachineAnimComponent: CheckIsValid refreshes the
	/// validity that IsValid reports, SetupCounts reserves its float and bool slots from the running
	/// totals, Reset puts its slots back to the start state (on or off), and RunAnim steps it on
	/// those slots.
	/// </summary>
	public interface IAnimImplementation
	{
		void CheckIsValid();

		bool IsValid();

		void SetupCounts(ref int floatCount, ref int boolCount);

		void Reset(ref float[] floatData, ref bool[] boolData, bool isOn = false);

		void RunAnim(float dt, bool isOn, ref float[] floatData, ref bool[] boolData);
	}
}
