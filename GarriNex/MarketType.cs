/*
 * Names store markets, with AppStore as 0 and Unknown last.
 */
namespace GarriNex
{
	public enum MarketType : int
	{
		AppStore		= 0,
		PlayGoogle,
		TStore,
		Unknown,
	}
}
