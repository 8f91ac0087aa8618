// Stands in for FIMSpace's node graph (FIMSpace.Graph): port attributes and port states.
using System;

namespace FIMSpace.Graph
{
	public enum EPortPinType
	{
		Input,
	}

	public enum EPortValueDisplay
	{
		Default,
		HideValue,
	}

	public enum EPortPinState
	{
		Empty,
		Connected,
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class PortAttribute : Attribute
	{
		public EPortPinType PinType { get; private set; }
		public EPortValueDisplay ValueDisplayMode { get; private set; }

		public PortAttribute(EPortPinType pinType, EPortValueDisplay displayMode = EPortValueDisplay.Default)
		{
			PinType = pinType;
			ValueDisplayMode = displayMode;
		}
	}
}
