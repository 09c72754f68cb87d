/*
 * Numbers six startup steps from 1 to 6, so default 0 matches no named member.
 */
namespace GarriNex
{
	public enum FunnelStep : int
	{
		Startup			= 1,
		IntroCinema		= 2,
		AssetDownload	= 3,
		Login			= 4,
		Tutorial		= 5,
		ReadyToPlay		= 6,
	}
}
