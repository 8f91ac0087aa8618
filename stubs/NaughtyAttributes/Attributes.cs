// Stands in for NaughtyAttributes (NaughtyAttributes): inspector attributes; they only hold their arguments.
using System;

namespace NaughtyAttributes
{
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class ReadOnlyAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method)]
	public class ShowIfAttribute : Attribute
	{
		public string Condition { get; private set; }

		public ShowIfAttribute(string condition)
		{
			Condition = condition;
		}
	}

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method)]
	public class HideIfAttribute : Attribute
	{
		public string Condition { get; private set; }

		public HideIfAttribute(string condition)
		{
			Condition = condition;
		}
	}

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class FoldoutAttribute : Attribute
	{
		public string Name { get; private set; }

		public FoldoutAttribute(string name)
		{
			Name = name;
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class AllowNestingAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class ExpandableAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class ReorderableListAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class ResizableTextAreaAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class MinMaxSliderAttribute : Attribute
	{
		public float MinValue { get; private set; }
		public float MaxValue { get; private set; }

		public MinMaxSliderAttribute(float minValue, float maxValue)
		{
			MinValue = minValue;
			MaxValue = maxValue;
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class DropdownAttribute : Attribute
	{
		public string ValuesName { get; private set; }

		public DropdownAttribute(string valuesName)
		{
			ValuesName = valuesName;
		}
	}

	public enum EButtonEnableMode
	{
		Always,
		Editor,
	}

	[AttributeUsage(AttributeTargets.Method)]
	public class ButtonAttribute : Attribute
	{
		public string Text { get; private set; }
		public EButtonEnableMode SelectedEnableMode { get; private set; }

		public ButtonAttribute(string text = null, EButtonEnableMode enabledMode = EButtonEnableMode.Always)
		{
			Text = text;
			SelectedEnableMode = enabledMode;
		}
	}
}
