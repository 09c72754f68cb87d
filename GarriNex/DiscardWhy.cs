/*
 * Lists the reasons an item is discarded, starting at 0 with _Sold.
 */
namespace GarriNex
{
	public enum DiscardWhy : int
	{
		_Sold			= 0,
		_Material,
		_Fusion,
		_SummonAgain,
		_Material_Exceed,
		_Material_Rune,
		_Replace,
	}
}
