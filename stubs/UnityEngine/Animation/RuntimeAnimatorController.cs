// Stands in for Unity's UnityEngine.RuntimeAnimatorController: an animator controller read from the data, its states with the bool parameters that select each, and each state's clip (length, loop, events).
using System;

namespace UnityEngine
{
	public class RuntimeAnimatorController : Object
	{
		/// <summary>The states, in order: the animator plays the first whose conditions all hold (none: it plays nothing).</summary>
		public State[] states;

		/// <summary>A state and its clip: how long it is, whether it loops, and the events it sends on the way.</summary>
		[Serializable]
		public class State
		{
			public string name;
			public Condition[] conditions;
			public float length;
			public bool loop;
			public Event[] events;
		}

		/// <summary>A bool parameter and the value it must have for the state to play.</summary>
		[Serializable]
		public class Condition
		{
			public string parameter;
			public bool value;
		}

		/// <summary>An animation event: at that time in the clip the method of that name is called on the animator's object.</summary>
		[Serializable]
		public class Event
		{
			public float time;
			public string functionName;
		}
	}
}
