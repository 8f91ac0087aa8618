// Stands in for Mirror's attributes ([Command], [ClientRpc], [TargetRpc], [SyncVar]).
using System;

namespace Mirror
{
	/// <summary>Called on a client, runs on the server (see RemoteCalls).</summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class CommandAttribute : Attribute
	{
		public bool requiresAuthority = true;
	}

	/// <summary>Called on the server, runs on every ready client (but the owner's when includeOwner is false).</summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class ClientRpcAttribute : Attribute
	{
		public bool includeOwner = true;
	}

	/// <summary>Called on the server, runs on one client: the first NetworkConnection parameter, or the owner.</summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class TargetRpcAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Field)]
	public class SyncVarAttribute : Attribute
	{
		public string hook;
	}
}
