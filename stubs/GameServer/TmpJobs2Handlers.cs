// temp
namespace GameServer
{
	public partial class GameServerStandIn
	{
		void AddAccountHandlers() { }
	}
}
