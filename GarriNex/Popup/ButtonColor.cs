/*
 * Names three popup button colours, with Blue as 0.
 */
namespace GarriNex.Popup
{
	public enum ButtonColor
	{
		Blue,
		Red,
		Yellow,
	}
}
