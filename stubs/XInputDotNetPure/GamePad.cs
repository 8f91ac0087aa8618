// Stands in for XInputDotNet (XInputDotNetPure): Xbox pad rumble. No pad is connected, so vibration goes nowhere.
namespace XInputDotNetPure
{
	public enum PlayerIndex
	{
		One,
	}

	public static class GamePad
	{
		/// <summary>No pad is connected; the motor speeds are not sent anywhere.</summary>
		public static void SetVibration(PlayerIndex playerIndex, float leftMotor, float rightMotor)
		{
		}
	}
}
