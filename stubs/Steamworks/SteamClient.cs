// Stands in for Facepunch.Steamworks' SteamClient and SteamId (Steamworks): Steam is not running, so the client never becomes valid and Init throws.
using System;

namespace Steamworks
{
	public static class SteamClient
	{
		public static bool IsValid => false;

		/// <summary>Throws: Steam is not running on this machine.</summary>
		public static void Init(uint appid)
		{
			throw new Exception("Steam is not running");
		}

		/// <summary>True: no platform client launched the game, so it must be restarted through one.</summary>
		public static bool RestartAppIfNecessary(uint appid) => true;

		/// <summary>Not signed in: the empty id.</summary>
		public static SteamId SteamId => default(SteamId);

		/// <summary>Not signed in: no name.</summary>
		public static string Name => "";

		/// <summary>Nothing was initialized, so there is nothing to shut down.</summary>
		public static void Shutdown()
		{
		}
	}

	public struct SteamId : IEquatable<SteamId>
	{
		public ulong Value;

		public static implicit operator SteamId(ulong value) => new SteamId { Value = value };
		public static implicit operator ulong(SteamId id) => id.Value;

		public bool Equals(SteamId other) => Value == other.Value;
		public override bool Equals(object obj) => obj is SteamId s && Equals(s);
		public override int GetHashCode() => Value.GetHashCode();
		public static bool operator ==(SteamId a, SteamId b) => a.Value == b.Value;
		public static bool operator !=(SteamId a, SteamId b) => a.Value != b.Value;
		public override string ToString() => Value.ToString();
	}

	public enum Result
	{
		None = 0,
		OK = 1,
	}

	public enum ConnectionState
	{
		None = 0,
		ClosedByPeer = 4,
		ProblemDetectedLocally = 5,
	}
}
