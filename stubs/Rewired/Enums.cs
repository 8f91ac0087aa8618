// Stands in for Rewired's enums (Rewired): controller kinds and axis ranges.
namespace Rewired
{
	public enum ControllerType
	{
		Keyboard,
		Mouse,
		Joystick,
	}

	public enum AxisRange
	{
		Full,
		Positive,
		Negative,
	}
}
