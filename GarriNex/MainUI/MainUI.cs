/*
 * Enums and an options struct for the main UI: sections, reasons for returning to login, tutorial
 * message placement and toggle settings.
 */
namespace GarriNex.MainUI
{
	public enum SectionPos
	{
		Dock = 0,
		House,
		Square,
		Blacksmith,
		Shop,
		WorldMap,
		Pub,
		LocalMap,
		Training,
		Login,
		CreateChar,
		Craft,
		/// <summary>
		/// Sky is the one member added beyond the other SectionPos list; shared members keep the
		/// same values.
		/// </summary>
		Sky,
	}

	public enum MoveToLoginType
	{
		Logout,
		NetworkError,
	}

	public enum Tutorial_MsgPos
	{
		Top,
		Bottom,
	}

	public struct Option_data
	{
		public bool bgm;
		public bool sfx;
		public bool completion;
		public bool kakao;
		public bool raid;
	}
}
