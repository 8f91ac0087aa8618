// Stands in for the GameAnalytics SDK (GameAnalyticsSDK): analytics events; nothing is sent anywhere.
namespace GameAnalyticsSDK
{
	public enum GAProgressionStatus
	{
		Undefined,
		Start,
	}

	public static class GameAnalytics
	{
		/// <summary>No analytics service is reached: the SDK stays uninitialized and events are dropped.</summary>
		public static void Initialize()
		{
		}

		public static void NewProgressionEvent(GAProgressionStatus progressionStatus, string progression01)
		{
		}

		public static void NewDesignEvent(string eventName)
		{
		}
	}
}
