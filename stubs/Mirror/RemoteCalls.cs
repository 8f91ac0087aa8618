// Stands in for Mirror's weaver-generated remote call plumbing: [Command], [ClientRpc] and [TargetRpc] methods are patched at run time to travel as CommandMessage/RpcMessage bytes.
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace Mirror
{
	internal enum RemoteCallType
	{
		Command,
		ClientRpc,
		TargetRpc
	}

	internal static class RemoteCalls
	{
		internal class Remote
		{
			public MethodInfo method;
			public RemoteCallType kind;
			public int hash;
			public bool requiresAuthority;
			public bool includeOwner;
			/// <summary>Index of the parameter filled in by the receiver (a Command's sender, a TargetRpc's target), or -1.</summary>
			public int connectionParam = -1;
			public Action<NetworkWriter, object>[] writers;
			public Func<NetworkReader, object>[] readers;

			public override string ToString() { return method.DeclaringType.Name + "." + method.Name; }
		}

		static readonly Dictionary<int, Remote> byHash = new Dictionary<int, Remote>();
		static readonly Dictionary<RuntimeMethodHandle, Remote> byMethod = new Dictionary<RuntimeMethodHandle, Remote>();
		static readonly HashSet<Type> prepared = new HashSet<Type>();
		static Harmony harmony;
		static bool patchingFailed;

		/// <summary>The method the receiving side is invoking for real; its prefix lets it run once.</summary>
		[ThreadStatic] static Remote bypass;

		internal static void Prepare(Type type)
		{
			lock (prepared)
			{
				for (Type t = type; t != null && t != typeof(NetworkBehaviour); t = t.BaseType)
				{
					if (!prepared.Add(t)) break;
					foreach (MethodInfo method in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						Remote remote = Describe(method);
						if (remote != null) Register(remote);
					}
				}
			}
		}

		static Remote Describe(MethodInfo method)
		{
			var remote = new Remote { method = method };
			CommandAttribute command = method.GetCustomAttribute<CommandAttribute>();
			ClientRpcAttribute rpc = method.GetCustomAttribute<ClientRpcAttribute>();
			TargetRpcAttribute target = method.GetCustomAttribute<TargetRpcAttribute>();
			ParameterInfo[] ps = method.GetParameters();
			if (command != null)
			{
				remote.kind = RemoteCallType.Command;
				remote.requiresAuthority = command.requiresAuthority;
				for (int i = 0; i < ps.Length; i++)
					if (ps[i].ParameterType == typeof(NetworkConnectionToClient)) remote.connectionParam = i;
			}
			else if (rpc != null)
			{
				remote.kind = RemoteCallType.ClientRpc;
				remote.includeOwner = rpc.includeOwner;
			}
			else if (target != null)
			{
				remote.kind = RemoteCallType.TargetRpc;
				if (ps.Length > 0 && typeof(NetworkConnection).IsAssignableFrom(ps[0].ParameterType)) remote.connectionParam = 0;
			}
			else return null;

			var signature = new System.Text.StringBuilder(method.DeclaringType.FullName + "::" + method.Name + "(");
			remote.writers = new Action<NetworkWriter, object>[ps.Length];
			remote.readers = new Func<NetworkReader, object>[ps.Length];
			for (int i = 0; i < ps.Length; i++)
			{
				Type p = ps[i].ParameterType;
				signature.Append(p.FullName).Append(',');
				if (i == remote.connectionParam) continue;
				remote.writers[i] = (Action<NetworkWriter, object>)typeof(RemoteCalls).GetMethod(nameof(WriteBoxed), BindingFlags.NonPublic | BindingFlags.Static)
					.MakeGenericMethod(p).CreateDelegate(typeof(Action<NetworkWriter, object>));
				remote.readers[i] = (Func<NetworkReader, object>)typeof(RemoteCalls).GetMethod(nameof(ReadBoxed), BindingFlags.NonPublic | BindingFlags.Static)
					.MakeGenericMethod(p).CreateDelegate(typeof(Func<NetworkReader, object>));
			}
			remote.hash = MessagePacking.StableHash32(signature.Append(')').ToString());
			return remote;
		}

		static void WriteBoxed<T>(NetworkWriter writer, object value) { Writer<T>.write(writer, (T)value); }
		static object ReadBoxed<T>(NetworkReader reader) { return Reader<T>.read(reader); }

		static void Register(Remote remote)
		{
			byHash[remote.hash] = remote;
			byMethod[remote.method.MethodHandle] = remote;
			if (patchingFailed) return;
			try
			{
				if (harmony == null) harmony = new Harmony("stubs.mirror.remotecalls");
				harmony.Patch(remote.method, prefix: new HarmonyMethod(typeof(RemoteCalls).GetMethod(nameof(Prefix), BindingFlags.NonPublic | BindingFlags.Static)));
			}
			catch (Exception e)
			{
				patchingFailed = true;
				Debug.LogWarning("Mirror stand-in: remote calls cannot be routed on this runtime, they run as plain calls. " + e.Message);
			}
		}

		/// <summary>Runs before every remote-call method: sends it instead, unless the receiver is invoking it.</summary>
		static bool Prefix(object __instance, object[] __args, MethodBase __originalMethod)
		{
			if (!byMethod.TryGetValue(__originalMethod.MethodHandle, out Remote remote)) return true;
			if (bypass == remote)
			{
				bypass = null;
				return true;
			}
			var behaviour = (NetworkBehaviour)__instance;
			try
			{
				Send(remote, behaviour, __args);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
			return false;
		}

		static ArraySegment<byte> WriteArgs(Remote remote, object[] args)
		{
			var writer = new NetworkWriter();
			for (int i = 0; i < args.Length; i++)
				if (i != remote.connectionParam) remote.writers[i](writer, args[i]);
			return writer.ToArraySegment();
		}

		static void Send(Remote remote, NetworkBehaviour behaviour, object[] args)
		{
			NetworkIdentity identity = behaviour.netIdentity;
			if (remote.kind == RemoteCallType.Command)
			{
				if (!NetworkClient.active || NetworkClient.connection == null)
				{
					Debug.LogError($"Command {remote} called on {behaviour.name} without an active client.");
					return;
				}
				if (identity.netId == 0 && NetworkServer.active) NetworkServer.Spawn(identity.gameObject);
				if (identity.netId == 0 || !identity.isClient)
				{
					Debug.LogWarning($"Command {remote} called on {behaviour.name}, which is not spawned on this client.");
					return;
				}
				if (remote.requiresAuthority && !identity.isOwned)
				{
					Debug.LogWarning($"Command {remote} called on {behaviour.name} without authority.");
					return;
				}
				NetworkClient.Send(new CommandMessage { netId = identity.netId, componentIndex = identity.IndexOf(behaviour), functionHash = remote.hash, payload = WriteArgs(remote, args) });
				return;
			}

			if (!NetworkServer.active)
			{
				Debug.LogError($"{remote.kind} {remote} called on {behaviour.name} when the server is not active.");
				return;
			}
			if (identity.netId == 0) NetworkServer.Spawn(identity.gameObject);
			var message = new RpcMessage { netId = identity.netId, componentIndex = identity.IndexOf(behaviour), functionHash = remote.hash, payload = WriteArgs(remote, args) };
			if (remote.kind == RemoteCallType.TargetRpc)
			{
				NetworkConnection target = remote.connectionParam >= 0 ? args[remote.connectionParam] as NetworkConnection : identity.connectionToClient;
				if (!(target is NetworkConnectionToClient))
				{
					Debug.LogError($"TargetRpc {remote} called on {behaviour.name} without a client connection to send to.");
					return;
				}
				target.Send(message);
				return;
			}
			foreach (NetworkConnectionToClient conn in new List<NetworkConnectionToClient>(NetworkServer.connections.Values))
			{
				if (!conn.isReady) continue;
				if (!remote.includeOwner && conn == identity.connectionToClient) continue;
				conn.Send(message);
			}
		}

		/// <summary>The server's handler: runs the command's body with the sending connection filled in.</summary>
		internal static void OnCommandMessage(NetworkConnectionToClient conn, CommandMessage message)
		{
			if (!NetworkServer.spawned.TryGetValue(message.netId, out NetworkIdentity identity) || identity == null)
			{
				Debug.LogWarning($"Spawned object not found when handling Command message netId={message.netId}");
				return;
			}
			if (!byHash.TryGetValue(message.functionHash, out Remote remote) || remote.kind != RemoteCallType.Command)
			{
				Debug.LogWarning($"Unknown Command (hash {message.functionHash}) for netId={message.netId}");
				return;
			}
			if (remote.requiresAuthority && identity.connectionToClient != conn)
			{
				Debug.LogWarning($"Command {remote} for netId={message.netId} received from a connection without authority.");
				return;
			}
			Invoke(remote, identity.GetBehaviour(message.componentIndex), message.payload, conn);
		}

		/// <summary>The client's handler: runs the rpc's body, a TargetRpc's connection being this client's.</summary>
		internal static void OnRpcMessage(RpcMessage message)
		{
			if (!NetworkClient.spawned.TryGetValue(message.netId, out NetworkIdentity identity) || identity == null)
			{
				Debug.LogWarning($"Spawned object not found when handling Rpc message netId={message.netId}");
				return;
			}
			if (!byHash.TryGetValue(message.functionHash, out Remote remote) || remote.kind == RemoteCallType.Command)
			{
				Debug.LogWarning($"Unknown Rpc (hash {message.functionHash}) for netId={message.netId}");
				return;
			}
			Invoke(remote, identity.GetBehaviour(message.componentIndex), message.payload, NetworkClient.connection);
		}

		static void Invoke(Remote remote, NetworkBehaviour behaviour, ArraySegment<byte> payload, NetworkConnection conn)
		{
			if (behaviour == null || !remote.method.DeclaringType.IsInstanceOfType(behaviour))
			{
				Debug.LogWarning($"{remote.kind} {remote}: no matching component on the object.");
				return;
			}
			var reader = new NetworkReader(payload);
			ParameterInfo[] ps = remote.method.GetParameters();
			object[] args = new object[ps.Length];
			for (int i = 0; i < ps.Length; i++)
				args[i] = i == remote.connectionParam ? conn : remote.readers[i](reader);
			bypass = remote;
			try
			{
				remote.method.Invoke(behaviour, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
			}
			finally
			{
				bypass = null;
			}
		}
	}
}
