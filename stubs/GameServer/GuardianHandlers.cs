// The game server's plain stand-in: the guardian messages (summon, enchant, grow, fuse, combine, sacrifice, sell, soul stones, book).
using System.Collections.Generic;
using TelteLor.MiniJSON;

namespace GameServer
{
	public partial class GameServerStandIn
	{
		void AddGuardianHandlers()
		{
		}
	}
}
