// Stands in for the FizzyFacepunch Steam transport for Mirror (Mirror.FizzySteam): Steam is not signed in, so no peer is reached.
using UnityEngine;

namespace Mirror.FizzySteam
{
	public class FizzyFacepunch : OfflineTransport
	{
		public uint SteamAppID;

		public override int GetMaxPacketSize(int channelId = 0) { return 1200; }
	}
}
