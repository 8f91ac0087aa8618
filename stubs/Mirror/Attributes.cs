// Stands in for Mirror's attributes ([Command], [ClientRpc], [TargetRpc], [SyncVar], [Server], [Client]).
using System;

namespace Mirror
{
	/// <summary>Called on a client, runs on the server (see RemoteCalls).</summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class CommandAttribute : Attribute
	{
		public int channel = 0;
		public bool requiresAuthority = true;
	}

	/// <summary>Called on the server, runs on every ready client (but the owner's when includeOwner is false).</summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class ClientRpcAttribute : Attribute
	{
		public int channel = 0;
		public bool includeOwner = true;
	}

	/// <summary>Called on the server, runs on one client: the first NetworkConnection parameter, or the owner.</summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class TargetRpcAttribute : Attribute
	{
		public int channel = 0;
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class SyncVarAttribute : Attribute
	{
		public string hook;
	}

	[AttributeUsage(AttributeTargets.Method)]
	public class ServerAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Method)]
	public class ClientAttribute : Attribute { }
}
